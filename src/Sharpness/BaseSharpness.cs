using Rendario.Imaging;
using RENDARIO.Applications.AIA.AutoFocus.Filters;

namespace RENDARIO.Applications.AIA.AutoFocus.Sharpness
{
    /// <summary>
    /// Basic implementation of ISharpness
    /// </summary>
    public abstract class BaseSharpness : ISharpness
    {
        /// <summary>
        /// The pipeline starts empty. Subclasses add their own preprocessing filters.
        /// </summary>
        private FilterPipeline _preprocessors = new FilterPipeline();
        /// <summary>
        /// Each criterion has its own RIPL, separate from the instance shared by filters.
        /// </summary>
        private RIPL _ripl = new RIPL();
        private string _name = string.Empty;

        /// <summary>
        /// Constructs the BaseSharpness.
        /// </summary>
        /// <param name="name">Name for the isharpness.</param>
        protected BaseSharpness(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Name of the concrete instance
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Allows prepocessing of the image according to pipeline.
        /// </summary>
        protected FilterPipeline PreProcessors { get { return _preprocessors; } }

        /// <summary>
        /// RIPL functionality.
        /// </summary>
        protected RIPL Ripl { get { return _ripl; } }

        /// <summary>
        /// Calculates sharpness of an image.
        /// </summary>
        /// <param name="image">Image whose sharpness is tobe determined.</param>
        /// <returns></returns>
        public abstract double Calculate(RawImage image);
    }
}
