namespace SolsaVik.Controls
{
    public partial class SandboxList
    {
        /// <summary>
        /// Holds one SandboxRecord per sandbox; InitializeComponent stretches them to its width.
        /// </summary>
        public SandboxList()
        {
            this.InitializeComponent();
        }
    }
}
