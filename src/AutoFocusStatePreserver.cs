using Rendario.Applications.SAL;
using Rendario.Applications.SAL.Beams;
using Rendario.Applications.SAL.Imaging;

namespace RENDARIO.Applications.AIA.AutoFocus
{
    /// <summary>
    /// Preservation of the state of the microsocope during AutoFocus.
    /// </summary>
    public class AutoFocusStatePreserver
    {
        private ScanSettings _preserveCurrentScanSettings;
        private ScanSettings _preserveFullFrameSettings;
        private ScanSettings _preserveReducedAreaSettings;
        private bool _preserveIsScanning;

        private IImageDataSource _imageDataSource;

        /// <summary>
        /// This binds to the default electron-beam image data source once, so Preserve and Restore
        /// always act on that same source.
        /// </summary>
        public AutoFocusStatePreserver()
        {
            IMicroscope microscope = Microscope.GetMicroscopeInterface();
            _imageDataSource = microscope.Imaging.ImageDataSourceManager.GetDefaultImageDataSource(Rendario.Common.Metadata.BeamType.ElectronBeam);
        }

        /// <summary>
        /// Preserve current state of microscope.
        /// </summary>
        public void Preserve()
        {
            // Restore applies whatever these fields hold, so Preserve must run before Restore.
            _preserveCurrentScanSettings = _imageDataSource.ReadCurrentScanSettings();
            _preserveFullFrameSettings = _imageDataSource.ReadFullFrameScanSettings();
            _preserveReducedAreaSettings = _imageDataSource.ReadReducedAreaScanSettings();

            // Check scanning state.
            _preserveIsScanning = _imageDataSource.GetState() == ImageDataSourceState.Scanning;
        }

        /// <summary>
        /// Restore previously preserved state of microscope. Microscope needs to be in this state when done or
        /// the same operator might suffer very low quality images later on!!
        /// </summary>
        public void Restore()
        {
            // The settings are applied before the acquisition state is set, so a restarted scan
            // picks up the preserved settings.
            _imageDataSource.ApplyCurrentScanSettings(_preserveCurrentScanSettings);
            _imageDataSource.ApplyFullFrameScanSettings(_preserveFullFrameSettings);
            _imageDataSource.ApplyReducedAreaScanSettings(_preserveReducedAreaSettings);
            
            // Restore scan state.
            if (_preserveIsScanning)
            {
                // The scan is started or stopped to match what Preserve saw, whatever the run left
                // behind.
                _imageDataSource.StartAcquiring();
            }
            else
            {
                _imageDataSource.StopAcquiring();
            }
        }
    }
}
