using Torrimex.Navsuite.Common.UI;
using Torrimex.Navsuite.DeviceManagement.Common;

using Torrimex.Navsuite.Applications.Common;
using Torrimex.Navsuite.UI;
using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Navsuite.Common;

namespace Torrimex.Navsuite.Applications.AXISCamera
{
	/// <summary>
	/// The basic implementation of the Application class for the AXISCameraApplication.
	/// </summary>
	/// <remarks>
	/// The work of the application is done by AXISCameraController, which is attached to the 
	/// pane delivered by this class.
	/// </remarks>
	public sealed class AXISCameraApplication : ApplicationBase
	{
		/// <summary>
        /// Default constructor for AXISCameraApplication.
        /// </summary>
        public AXISCameraApplication()
        {
        }

        /// <summary>
        /// Called when the Application is instantiated; this application needs no initialisation.
        /// </summary>
        public override void Initialise()
        {
        }

        /// <summary>
        /// Determines whether or not the Application is available; if it is *not* available, 
        /// it returns the reason as an AppUnavailableReason enumeration value.
        /// </summary>
        /// <param name="paneArgs">
        /// A ChangePaneContentsEventArgs derivative containing the details on the pane to be changed 
        /// to.
        /// </param>
        /// <returns>
        /// NetworkUnavailable when the network is down, NoCameraDeviceOrDeviceUnavailable when no 
        /// camera is known, otherwise NotUnavailable.
        /// </returns>
        public override AppUnavailableReason GetAppUnavailableReason(ChangePaneContentsEventArgs paneArgs)
        {
			if( !NetworkAvailabilityHandler.Instance.IsNetworkAvailable )
			{
				return AppUnavailableReason.NetworkUnavailable;
			}
			if( AxisCameraManager.Instance.AxisCameras.Length == 0 )
			{
				return AppUnavailableReason.NoCameraDeviceOrDeviceUnavailable;
			}

			return AppUnavailableReason.NotUnavailable;
		}

        /// <summary>
        /// Converts the given ChangePaneContentsEventArgs derivative into an instance of the PaneBaseControl 
        /// derivative needed to realise the pane, and attaches its controller before returning it.
        /// </summary>
        /// <param name="paneArgs">
        /// A ChangePaneContentsEventArgs derivative containing the details on the pane to be changed to.
        /// </param>
        /// <returns>
        /// The instantiated and fully prepared PaneBaseControl derivative instance needed to realise the 
        /// pane described by the ChangePaneContentsEventArgs derivative.
        /// </returns>
        protected override PaneBaseControl DeliverPaneChild(ChangePaneContentsEventArgs paneArgs)
        {
			AXISCameraPaneForm aPane = new AXISCameraPaneForm();
			aPane.Controller = new AXISCameraController(aPane,this);

			return aPane;
        }

		/// <summary>
		/// returns true if this application requires the activeX control
		/// </summary>
		/// <returns></returns>
		protected override bool HasActiveX()
		{
			return true;
		}
	}
}
