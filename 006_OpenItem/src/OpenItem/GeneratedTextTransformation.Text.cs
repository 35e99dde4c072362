namespace OpenItem {

    public partial class GeneratedTextTransformation {

        /// <summary>
        /// Loads the model (Initialize throws when it cannot) and gives the text written so far;
        /// the template writes none of its own.
        /// </summary>
        public override string TransformText()
        {
            this.Initialize();
            return this.GenerationEnvironment.ToString();
        }
    }
}
