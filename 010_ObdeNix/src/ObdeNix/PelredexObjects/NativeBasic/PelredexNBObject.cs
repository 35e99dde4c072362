/*
 * Base type for the drawable controls of the native basic set, held in a tree of PelredexCommand
 * children. Layout settings such as margin, padding, size and alignment are forwarded to a
 * graphics-model object, which a subclass assigns to _model in its constructor before any of these
 * properties are used. Initialize hands the dispatcher down the tree, and MakeObjectDictionary
 * indexes every node by ControlId. The four neighbour references let MoveFocus pass focus from one
 * control to another. Equals and GetHashCode compare by ControlId alone.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using Pelredex.GraphicsModel;

using ObdeNix.Data;
using PelredexSize = Pelredex.GraphicsModel.PelredexSize;

using PelredexSizeComputing = Pelredex.GraphicsModel.PelredexSizeComputing;
using PelredexHorizontalAlignment = Pelredex.GraphicsModel.PelredexHorizontalAlignment;
using PelredexVerticalAlignment = Pelredex.GraphicsModel.PelredexVerticalAlignment;

namespace ObdeNix.PelredexObjects.NativeBasic
{
   public abstract class PelredexNBObject : PelredexCommand
	{
      public PelredexNBObject():this(PelredexCode.KCmdNull)
      {
      }
		public PelredexNBObject(PelredexCode code)
			: base(code)
		{
			// Every control starts with a default background brush, so Background is not null
			// unless a caller sets it to null.
			this.Background = new PelredexColorBrush(0, 0, 0, 0);
		}

      public ushort ControlId { get; set; }

		/// <summary>
		/// This is the layout node for the control. The forwarding properties below read and write
		/// it directly, so they throw NullReferenceException while it is still null.
		/// </summary>
		internal BaseModel _model;
		internal BaseModel Model 
		{
			get { return _model; }
		}

		internal PelredexThickness Margin
		{
			get { return _model.Margin; }
			set { _model.Margin = value; }
		}

		internal PelredexThickness Padding
		{
			get { return _model.Padding; }
			set { _model.Padding = value; }
		}

		internal PelredexPoint? Origin
		{
			get { return _model.Origin; }
			set { _model.Origin = value; }
		}

		internal PelredexSize Size
		{
			get { return _model.Size; }
			set { _model.Size = value; }
		}

		internal PelredexVerticalAlignment VerticalAlignment
		{
			get { return _model.VerticalAlignment; }
			set { _model.VerticalAlignment = value; }
		}
		internal PelredexHorizontalAlignment HorizontalAlignment
		{
			get { return _model.HorizontalAlignment; }
			set { _model.HorizontalAlignment = value; }

		}

		internal PelredexSizeComputing VerticalSizeComputing
		{
			get { return _model.VerticalSizeComputing; }
			set { _model.VerticalSizeComputing = value; }
		}

		internal PelredexSizeComputing HorizontalSizeComputing
		{
			get { return _model.HorizontalSizeComputing; }
			set { _model.HorizontalSizeComputing = value; }
		}

		public PelredexBrush Background { get; set; }
		public ushort CommonFlags { get; set; }
		public ushort SpecificFlags { get; set; }

		public bool BasicMode { get; set; }

		public bool Removing { get; set; }

		public abstract System.Windows.FrameworkElement DrawControl();

		public PelredexNBObject TopObject { get; set; }
		public PelredexNBObject BottomObject { get; set; }
		public PelredexNBObject LeftObject { get; set; }
		public PelredexNBObject RightObject { get; set; }

		public	bool	HasInputObjects	{ get ; set ; }


		public virtual void Initialize(IDispatcher dispatcher)
		{ 
			_dispatcher = dispatcher;

			// Every child must be a PelredexNBObject, or the cast in this foreach throws
			// InvalidCastException.
			foreach(PelredexNBObject child in this)
			{ 
				child.Initialize(dispatcher);
			}
		}

		public void MakeObjectDictionary(Dictionary<ushort, PelredexNBObject> dictionary)
		{ 
			// Dictionary.Add throws ArgumentException if two controls in the tree share a
			// ControlId, so ids must be unique within the dictionary passed in. Each parent is
			// added before its children, depth-first.
			dictionary.Add(this.ControlId, this);

			foreach(PelredexNBObject child in this)
			{
				child.MakeObjectDictionary(dictionary);
			}
		}

		/// <summary>
		/// The default returns null and is paired with HasControlData returning false.
		/// </summary>
		public virtual byte[] GetControlData()
		{ 
			return null; 
		}

		public virtual bool HasControlData()
		{ 
			return false;
		}

		/// <summary>
		/// Two distinct objects with the same ControlId count as equal and hash alike, so they also
		/// collide as keys in hash-based collections.
		/// </summary>
		public override bool Equals(object obj)
		{
			PelredexNBObject o = obj as PelredexNBObject;

			if (o == null) return false;

			return this.ControlId == o.ControlId;
			
}

		public override int GetHashCode()
		{
			return ControlId.GetHashCode();
		}

		private	bool	_focused;
		public virtual	void	SetFocus() 
		{ 
			_focused = true;
		}

		public virtual	PelredexNBObject	MoveFocus(FocusNavigationDirection direction)
		{
			// Focus is cleared before the target is touched. The neighbour for the requested
			// direction must therefore be set, or SetFocus on it throws NullReferenceException
			// after this control has already lost focus.
			RemoveFocus();

			switch (direction)
			{
				case FocusNavigationDirection.Left:
					LeftObject.SetFocus();
					return LeftObject;
				
				case FocusNavigationDirection.Up:
					TopObject.SetFocus();
					return TopObject;

				case FocusNavigationDirection.Right:
					RightObject.SetFocus();
					return RightObject;

				case FocusNavigationDirection.Down:
					BottomObject.SetFocus();
					return BottomObject;
			}
			
			// Directions other than the four arrows, such as Next or Previous, leave this control
			// unfocused and return null.
			return null;
		}

		public virtual	bool	IsFocused() 
		{ 
			return _focused; 
		}

		public virtual	bool	IsEdited() 
		{ 
			return false; 
		}

		public virtual	void	RemoveFocus() 
		{ 
			_focused = false;
		}

		public virtual	void	Enter() { }

		protected IDispatcher _dispatcher;

		public virtual System.Windows.FrameworkElement GetObject()
		{
			return null;
		}
	}
}
