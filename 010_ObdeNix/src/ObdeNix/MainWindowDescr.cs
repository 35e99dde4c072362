/*
 * Serializable record of a main window's width, height and two keyboard positions, with no
 * behaviour of its own.
 */
using System;
using Pelredex.GraphicsModel;
namespace ObdeNix
{
    [Serializable]
	class MainWindowDescr
	{
		public double Width
		{
			get;
			set;
		}

		public double Height
		{
			get;
			set;
		}

		internal PelredexPoint NBKeyboardPosition
		{
			get;
			set;
		}

		internal PelredexPoint BasicKeyboaardPosition
		{
			get;
			set;
		}
    }
}
