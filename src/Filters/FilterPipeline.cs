using Rendario.Imaging;

namespace RENDARIO.Applications.AIA.AutoFocus.Filters
{
    /// <summary>
    /// Represents a filter of an aggregation of several filters.
    /// </summary>
    public class FilterPipeline : BaseFilter
    {
        /// <summary>
        /// This uses the shared RIPL through the named base constructor. ApplyFilter just runs the
        /// added filters in order.
        /// </summary>
        public FilterPipeline() : base("Filter Pipeline") { }

        /// <summary>
        /// Preprocesses the image using the build-in filterpipeline
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public override RawImage ApplyFilter(RawImage image)
        {
            return PreProcess(image);
        }

        /// <summary>
        /// Add a filter to the pipeline.
        /// </summary>
        /// <param name="filter">Filter to add to the pipeline.</param>
        public void AddFilter(IImageFilter filter)
        {
            AddPreProcessor(filter);
        } 

    }
}
