using Microsoft.VisualStudio.Modeling.Design; 

namespace Pelredex.TorlaVo
{
	/// <summary>
	/// A directive processor for the 'TorlaVo' directive used in T4 Text Templates
	/// </summary>
	/// <remarks>
	/// Supported parameters are:
	/// 
	/// TorlaVo processor:
	/// - Provides: 
	///    - ComponentModel: The format is: '&lt;#@ TorlaVo processor name="TorlaVoDirectiveProcessor" #&gt;'
	/// - Requires: 
	///    - FileName: The name of the Pelredex.TorlaVo model file.
	///    
	/// </remarks>
	public sealed class TorlaVoDirectiveProcessor : TorlaVoDirectiveProcessorBase
	{
	}
}
