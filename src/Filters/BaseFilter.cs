using System.Collections.Generic;
using Rendario.Imaging;

namespace RENDARIO.Applications.AIA.AutoFocus.Filters
{
    /// <summary>
    /// Base for all filters defined in the AutoFocus library
    /// </summary>
    public abstract class BaseFilter : IImageFilter
    {
        private string _name = string.Empty;
        private RIPL _ripl;
        private List<IImageFilter> _filterPipeline = new List<IImageFilter>();

        /// <summary>
        /// Constructs a BaseFilter for implementing IImageFilter
        /// </summary>
        /// <param name="name">Used for aggregation filters</param>
        protected BaseFilter(string name) : this(true)
        {
            // A named filter always goes through the shared-RIPL constructor.
            _name = name;
        }

        /// <summary>
        /// Constructs a BaseFilter for implementing IImageFilter
        /// </summary>
        /// <param name="useSharedRipl">Specifies whether the shared RIPL instance shall be used</param>
        protected BaseFilter(bool useSharedRipl)
        {
            // False gives this filter its own RIPL. True uses one static instance common to every
            // filter built that way.
            if (!useSharedRipl)
            {
                _ripl = new RIPL();
            }
            else
            {
                _ripl = SharedRipl;
            }
        }

        /// <summary>
        /// RIPL instance for this filter
        /// </summary>
        protected RIPL Ripl { get { return _ripl; } }

        /// <summary>
        /// Adds a preprocessing algorithm to this filter
        /// </summary>
        protected void AddPreProcessor(IImageFilter filter)
        {
            _filterPipeline.Add(filter);
        }

        /// <summary>
        /// Shared RIPL instance
        /// </summary>
        private static RIPL SharedRipl = new RIPL();

        /// <summary>
        /// Preprocesses the image using the build-in filterpipeline
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        protected RawImage PreProcess(RawImage image)
        {
            RawImage img = image;
            // Filters run in the order they were added, each one receiving the previous output.
            // With none added, the input image is returned unchanged.
            foreach (IImageFilter filter in _filterPipeline)
            {
                img = filter.ApplyFilter(img);
            }
            return img;
        }

        /// <summary>
        /// Name of the filter
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Takes one image and applies a filter
        /// </summary>
        /// <param name="image">The image to filter</param>
        /// <returns>Resulting image</returns>
        public abstract RawImage ApplyFilter(RawImage image);
    }
}
