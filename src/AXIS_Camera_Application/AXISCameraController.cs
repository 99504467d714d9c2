using System.Collections;

using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Navsuite.UI;
using Torrimex.Navsuite.Applications.Common;
using Torrimex.Navsuite.Common.UI;

namespace Torrimex.Navsuite.Applications.AXISCamera
{
	/// <summary>
	/// The basic implementation of the Controller class for the AXISCameraApplication.
	/// </summary>
	/// <remarks>
	/// Sets up the application menu and the select camera dialog, and forwards the menu 
	/// actions to the pane.
	/// </remarks>
	public sealed class AXISCameraController : ControllerBase
	{
		/// <summary>
		/// Set only by the second constructor; with the default constructor it stays null and the
		/// menu and dialog setup methods throw NullReferenceException.
		/// </summary>
		private AXISCameraPaneForm _pane;

		#region -CTOR-
		/// <summary>
		/// Default constructor for AXISCameraController.
		/// </summary>
		public AXISCameraController() : base()
		{
		}
		
		/// <summary>
		/// Second constructor for AXISCameraController.
		/// </summary>
		/// <remarks>
		/// The second constructor is used when the controller is built to service a pane class 
		/// instance (the normal case), and allows the controller to store the pane.
		/// </remarks>
		public AXISCameraController(AXISCameraPaneForm pane, AXISCameraApplication app)
 		{
			_pane = pane;
		}
		#endregion
		
		#region -Implentation-
		/// <summary>
		/// Sets up the application's main menu and adds it to its pane class instance.
		/// </summary>
		public override void SetUpApplicationMenu( MenuController menuController)
		{
			_pane.ApplicationMenu = menuController.GetMenu( Torrimex.Navsuite.UI.ApplicationMenu.AXISCameraApplication, GetApplicationMenuDelegates() );
		}

		/// <summary>
		/// Sets up application dialogs and prepares them for use by a given pane.
		/// </summary>
		public override void SetUpDialogs(MenuController menuController)
		{
			base.SetUpDialogs( menuController );
			// The select camera menu is built with the dialog's Key, and its menu and title are
			// assigned before the dialog is registered with the pane.
			_pane.SelectCameraDialog.DialogMenu = menuController.GetMenu( Torrimex.Navsuite.UI.ApplicationDialogMenu.SelectCameraDialog, GetSelectCameraMenuDelegates(), _pane.SelectCameraDialog.Key );
			_pane.SelectCameraDialog.DialogTitle = LT.Get("Select Video Source");
			_pane.RegisterDialog( _pane.SelectCameraDialog );
		}
		#endregion // Implementation

		#region Application Menu Delegates

		private ArrayList GetApplicationMenuDelegates()
		{
			ArrayList aDelegates = new ArrayList();

			// Delegates are passed to GetMenu in the order added here. DummyDelegate0 takes the
			// first slot and does nothing when invoked, so inserting or removing an entry moves
			// every handler after it.
			aDelegates.Add( new MultiChangedEventHandler( DummyDelegate0 ) );
			aDelegates.Add( new MultiChangedEventHandler( GoToPanTiltZoomPanel ) );
			aDelegates.Add( new MultiChangedEventHandler( GoToMainPanel ) );
			aDelegates.Add( new MultiChangedEventHandler( ToggleFullScreen ) );
			aDelegates.Add( new MultiChangedEventHandler( RecordVideo ) );
			aDelegates.Add( new MultiChangedEventHandler( SelectCamera ) );
			aDelegates.Add( new MultiChangedEventHandler( DoPanLeft ) );
			aDelegates.Add( new MultiChangedEventHandler( DoPanRight ) );
			aDelegates.Add( new MultiChangedEventHandler( DoPanUp ) );
			aDelegates.Add( new MultiChangedEventHandler( DoPanDown ) );
			aDelegates.Add( new MultiChangedEventHandler( DoZoomIn ) );
			aDelegates.Add( new MultiChangedEventHandler( DoZoomOut ) );

			return aDelegates;
		}

		#endregion

		#region Select CameraMenu Delegates

		private ArrayList GetSelectCameraMenuDelegates()
		{
			ArrayList aDelegates = new ArrayList();

			// Same ordering rule as the application menu: return first, then select.
			aDelegates.Add( new MultiChangedEventHandler( DoReturnFromSelectCamera ) );
			aDelegates.Add( new MultiChangedEventHandler( DoSelectCamera ) );

			return aDelegates;
		}

		private void DoReturnFromSelectCamera( object sender, MultiChangedEventArgs e )
		{
			_pane.DoReturnFromSelectCamera();
		}

		private void DoSelectCamera( object sender, MultiChangedEventArgs e )
		{
			_pane.DoSelectCamera();
		}

		#endregion		

		#region Callback Functions

		private void DummyDelegate0(object sender, MultiChangedEventArgs e)
		{
		}
		
		private void SelectCamera(object sender, MultiChangedEventArgs e)
		{
			_pane.DoGoToSelectCamera();			
		}

		private void GoToPanTiltZoomPanel(object sender, MultiChangedEventArgs e)
		{
			// The panel is chosen by name, so this string has to match a panel name the
			// application menu knows.
			_pane.ApplicationMenu.SetCurrentPanel( "PanTiltZoomPanel" );
		}

		private void GoToMainPanel(object sender, MultiChangedEventArgs e)
		{
			_pane.ApplicationMenu.SetCurrentPanel( "MainPanel" );
		}

		private void DoPanLeft(object sender, MultiChangedEventArgs e)
		{
			// Each direction handler sends one fixed command string; the pane does the sending.
			_pane.SendPanTiltZoom( "move=left" );
		}
		
		private void DoPanRight(object sender, MultiChangedEventArgs e)
		{
			_pane.SendPanTiltZoom( "move=right" );
		}	

			private void DoPanUp(object sender, MultiChangedEventArgs e)
		{
			_pane.SendPanTiltZoom( "move=up" );
		}		
		
		private void DoPanDown(object sender, MultiChangedEventArgs e)
		{
			_pane.SendPanTiltZoom( "move=down" );
		}	

		private void DoZoomIn(object sender, MultiChangedEventArgs e)
		{
			// Zoom in and zoom out send the same magnitude with opposite sign.
			_pane.SendPanTiltZoom( "rzoom=1000" );
		}		
		
		private void DoZoomOut(object sender, MultiChangedEventArgs e)
		{
			_pane.SendPanTiltZoom( "rzoom=-1000" );
		}	

		private void ToggleFullScreen(object sender, MultiChangedEventArgs e)
		{
			_pane.ToggleFullScreen();
		}			
		
		private void RecordVideo(object sender, MultiChangedEventArgs e)
		{
			_pane.DoRecord();
		}						

		#endregion
	}
}
