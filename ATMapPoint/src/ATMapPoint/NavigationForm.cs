/*
 * Drives a touch-screen GPS navigation screen: a MapPoint ActiveX map shows the position from NMEA
 * fixes, and the form routes from that position to a chosen address, place or saved favourite. GPS
 * events move a "me" pushpin and invalidate the directions panel; its paint handler then finds the
 * current route step, fills in the arrow, instruction, distance and remaining-distance labels, and
 * may speak the instruction through SAPI. Route completion (RouteAfterCalculate) caches the step
 * distances and switches OnActivate into the navigating layout, where rotation mode hides the real
 * map off-screen and shows a rotated bitmap copy. The expected call order is InitForm (creates the
 * parser, voice and favourites list), then ParseSkin (reads layout and options, then calls
 * SkinChange to create the map). Map access is serialized with lock(axMappointControl), and GPS
 * and paint state with lock(this).
 */
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.ComponentModel;
using System.Xml;
using AutoTouchDLL;
using AxMapPoint;
using SpeechLib;
using MapPoint;

namespace ATMapPoint
{
	/// <summary>
	/// Skinnable form hosted by the controlling form; the hotspot names and base-form props it
	/// reacts to come through ParseSkin and the base class.
	/// </summary>
	internal class NavigationForm : ATBase
	{
		private readonly Rectangle[] rghsNav =  
														{
															new Rectangle(16,520, 80, 72),
															new Rectangle(120,520, 80, 72),
															new Rectangle(312,528, 240, 64),
															new Rectangle(704,504, 88, 88),
															new Rectangle(), //8
															new Rectangle(), //9
															new Rectangle(), //10
															new Rectangle(), //11 
															new Rectangle(), //12
															new Rectangle(), //13
															new Rectangle() //14
														};

		/// <summary>
		/// Arrow image paths, relative to the working directory; ParseSkin's NavArrows node can
		/// replace them before OnLoadForm loads them.
		/// </summary>
		private string fileNavStraightArrow = "Straight Arrow.png";
		private string fileNavVeerLeft = "Veer Left.png";
		private string fileNavLeftArrow = "Left Arrow.png";
		private string fileNavVeerRight = "Veer Right.png";
		private string fileNavRightArrow = "Right Arrow.png";

		/// <summary>
		/// COM port for the GPS parser; -1 leaves the parser's own port setting untouched in
		/// InitForm.
		/// </summary>
		private int NavPort = -1;
		/// <summary>
		/// Minimum number of seconds between accepted GPS fixes; with the default 3, a fix arriving
		/// 2 s after the last accepted one is dropped.
		/// </summary>
		private int _nGPSDelay = 3;
		/// <summary>
		/// Index of the route step last found current; -1 means none yet, so GetCurrentDirection
		/// scans from the first step.
		/// </summary>
		private int iCurrentDirection = -1;

		/// <summary>
		/// Default layout rectangles and colours; ParseSkin overwrites them from skin XML, and
		/// SkinChange applies them to the controls.
		/// </summary>
		private Rectangle rcNavArrow = new Rectangle (8,8,150,150);
		private Rectangle rcDirections = new Rectangle(8,168,344,208);
		private Color colorDirections = Color.FromArgb(255,255,255);
		private Rectangle rcDistanceLeft = new Rectangle(8,440,344,32);
		private Color colorDistanceLeft = Color.FromArgb(255,255,255);
		private Rectangle rcDistanceToDirection = new Rectangle(184,8,160,152);
		private Color colorDistanceToDirection = Color.FromArgb(255,255,255);
		private Rectangle rcSpeed = new Rectangle(136,384,216,48);
		private Color colorSpeed = Color.FromArgb(255,255,255);
		private Rectangle rcComPortStatus = new Rectangle(344,496,152,16);
		private Color colorComPort = Color.FromArgb(255,255,255);
		/// <summary>
		/// Directions panel placed right of the navigating map: x = 8 + 408, just past the 400-wide
		/// navigating map at x = 8.
		/// </summary>
		private Rectangle rcDirectionalPanel = new Rectangle(8+408,8,360,480);
		/// <summary>
		/// Map bounds when no calculated route exists (full-width browsing) versus while navigating
		/// (left portion, beside the directions panel).
		/// </summary>
		private Rectangle rcMapPointViewing = new Rectangle(8,8,768,480);
		private Rectangle rcMapPointNavigating = new Rectangle(8,8,400,480);

		private bool bUseWindowRotation;
		private bool bUseVoiceOutput;
		private Font fontDirections;
		private Font fontDistanceLeft;
		private Font fontDistanceToDirection;
		private Font fontSpeed;
		private Font fontComPort;

		private AxMappointControl axMappointControl;
		private bool _bMetric;
		private System.Windows.Forms.Panel panelDirectionalInfo;
		private bool bInitialised = false;
		private GpsToolsNET.NmeaParser GPSParser = null;
		private MapPoint.Pushpin pushpinCurrentLocation=null;
		private MapPoint.Pushpin pushpinStart=null;
		private MapPoint.Location destination=null;
		private bool bNavigating = false;
		private double dLat;
		private double dLong;
		private System.Windows.Forms.Label labelSpeed;
		private System.Windows.Forms.Label labelInstruction;
		private PictureBox pictureboxNavArrow;
		private double dAlt;
		private Label labelDirections;
		private Label labelDistanceLeft;
		internal Label labelDistanceTillDirection;
		/// <summary>
		/// Timestamp of the last accepted fix, used by GPSParser_OnGpsFix to throttle updates to
		/// one per _nGPSDelay seconds.
		/// </summary>
		private DateTime dt_LastFix =  DateTime.Now;
		private DateTime dt_LastMove = DateTime.Now;

		#region Images for Directions
		/// <summary>
		/// Slots in rgimageDirection; the numeric values index the array, so the order here must
		/// match the five loads in OnLoadForm.
		/// </summary>
		private enum ArrowImage : int
		{
			AI_Straight,
			AI_Veer_Left,
			AI_Left,
			AI_Veer_Right,
			AI_Right
		};

		/// <summary>
		/// Loaded arrow images, one per ArrowImage value; entries stay null if OnLoadForm fails
		/// before reaching them.
		/// </summary>
		private System.Drawing.Image[] rgimageDirection = new System.Drawing.Image[5];
		
		/// <summary>
		/// Direction whose arrow is currently shown, so the picture box is updated only when the
		/// current step changes.
		/// </summary>
		private MapPoint.Direction _dirLastPainted = null;
		#endregion
		private Label labelComStatus;

		/// <summary>
		/// Region used when SkinChange creates a new map; set from the skin's MapPointRegion node.
		/// </summary>
		private GeoMapRegion MapRegion = GeoMapRegion.geoMapNorthAmerica;
		/// <summary>
		/// Steps of the last calculated route; set to null while a new route is being built.
		/// </summary>
		private MapPoint.Directions	_directions = null;
		/// <summary>
		/// Last instruction spoken, so each instruction is voiced once even though the panel
		/// repaints on every fix.
		/// </summary>
		private string _strLastDirectionSpoken = null;
		private ISpVoice _voice;
		/// <summary>
		/// Lowercase token to spoken-word table, applied word by word before text goes to the
		/// speech engine.
		/// </summary>
		private Hashtable _hashDirections;
		/// <summary>
		/// Saved favourite places, loaded from and saved to navfavs.xml in the app data folder.
		/// </summary>
		private System.Collections.Generic.List<FavouriteNavPoints> rgFavNavSpots;

		/// <summary>
		/// Shows a bitmap copy of the map at an angle when map rotation is on; the real map control
		/// is moved off-screen in that mode.
		/// </summary>
		private PaintWithTransparency.TransformableImage transformableImage;
		private string _strFile;
		private Timer timerForParsing;
		/// <summary>
		/// Length of each route step, indexed by Direction.Index; summed from the step after the
		/// current one to estimate distance left.
		/// </summary>
		private double[] _rgfpDistances;
		/// <summary>
		/// Number of ZoomIn calls made when the form loads and after each route is calculated; both
		/// can be set from NavOptions.
		/// </summary>
		private int _nStartMapZoom = 8, _nAfterRouteMapZoom=9;
		/// <summary>
		/// Guard so MakeRoute does not start a second route build while one is in progress, since
		/// it is called from menu, GPS fix and paint paths.
		/// </summary>
		private bool fMakingRoute = false;
		public override string SkinningName
		{
			get
			{
				return "Navigation";
			}
		}

		public NavigationForm()
		{
			_strFormName = "Navigation";
			InitializeComponent();
		}

		/// <summary>
		/// Sets up units, the GPS parser, saved favourites, the voice and the speech abbreviation
		/// table; must run before ParseSkin, which uses _voice.
		/// </summary>
		public override void InitForm(ControllingForm control)
		{
			base.InitForm (control);

			// Any map unit other than miles is treated as metric, which picks Kilometers/Meters in
			// the panel text.
			if (axMappointControl.Units == GeoUnits.geoMiles)
				_bMetric = false;
			else
				_bMetric = true;

			// Create the GPS parser (setting a valid license key)
			//
			GpsToolsNET.License license = new GpsToolsNET.License();
			license.LicenseKey  =   "YOUR_GPSTOOLS_LICENSE_KEY"; 

			// Adding the parser to Controls hosts it as a component of the form; its three events
			// feed position, movement and port status.
			GPSParser = new GpsToolsNET.NmeaParser();
			Controls.Add(GPSParser);
			GPSParser.NoEvents = false;
			GPSParser.OnComStatus +=new GpsToolsNET.OnComStatus(GPSParser_OnComStatus);
			GPSParser.OnGpsFix +=new GpsToolsNET.OnGpsFix(GPSParser_OnGpsFix);
			GPSParser.OnMovement +=new GpsToolsNET.OnMovement(GPSParser_OnMovement);
			if (NavPort != -1)
				GPSParser.ComPort = (short) NavPort;
			this.TopMost = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;

			_strFile = _controlForm.GetAppDataPath()+"\\navfavs.xml";
			LoadFile(_strFile);

			_voice = new SpVoiceClass();

			// Hashtable.Add throws on a duplicate key, so every key added here must be distinct.
			_hashDirections = new Hashtable();
			_hashDirections.Add ("st", "street");
			_hashDirections.Add ("sr", "state route");
			_hashDirections.Add ("ave", "avenue");
			_hashDirections.Add ("rd", "road");
			_hashDirections.Add ("520", "five twenty");
			_hashDirections.Add ("405", "four oh five");
			_hashDirections.Add ("ct", "court");
			_hashDirections.Add ("ln", "lane");
			_hashDirections.Add ("hwy", "highway");
			_hashDirections.Add ("us", "U S");
			_hashDirections.Add ("w", "west");
			_hashDirections.Add ("n", "north");
			_hashDirections.Add ("e", "east");
			_hashDirections.Add ("s", "south");
			// Voice volume changes from the controlling form are routed to OnNavigationChange;
			// Dispose removes this handler.
			_controlForm.OnNavigationChange += new ControllingForm.NavigationChangedEvent( OnNavigationChange );
		}

		/// <summary>
		/// Makes sure a map exists, then places every panel control at its skin rectangle, font and
		/// colour.
		/// </summary>
		public override void SkinChange()
		{
			SuspendLayout();
			lock(axMappointControl)
			{
				try
				{
					// A new map is created only when none is active, so repeated skin changes keep
					// the current map and route.
					if (null == axMappointControl.ActiveMap)
						axMappointControl.NewMap(MapRegion);
				}
				catch (Exception e0)
				{
					// If the configured region fails, the other of the two supported regions is
					// tried; if that also fails, the first error is rethrown.
					try
					{
						if (MapRegion == GeoMapRegion.geoMapNorthAmerica)
							axMappointControl.NewMap(GeoMapRegion.geoMapEurope);
						else
							axMappointControl.NewMap(GeoMapRegion.geoMapNorthAmerica);
					}
					catch (Exception)
					{
						throw e0;
					}
				}
			}
			// OnActivate checks this flag before switching to the navigating layout, so it is set
			// only once a map exists.
			bInitialised = true;
			base.SkinChange();

			panelDirectionalInfo.Location = this.rcDirectionalPanel.Location;
			panelDirectionalInfo.Size = this.rcDirectionalPanel.Size;
			pictureboxNavArrow.Location = this.rcNavArrow.Location;
			pictureboxNavArrow.Size = this.rcNavArrow.Size;
			labelDirections.Location = this.rcDirections.Location;
			labelDirections.Size = this.rcDirections.Size;
			labelDirections.Font = fontDirections;
			labelDirections.ForeColor = colorDirections;
			labelDistanceLeft.Location = this.rcDistanceLeft.Location;
			labelDistanceLeft.Size = this.rcDistanceLeft.Size;
			labelDistanceLeft.Font = fontDistanceLeft;
			labelDistanceLeft.ForeColor = colorDistanceLeft;
			labelDistanceTillDirection.Location = this.rcDistanceToDirection.Location;
			labelDistanceTillDirection.Size = this.rcDistanceToDirection.Size;
			labelDistanceTillDirection.Font = fontDistanceToDirection;
			labelDistanceTillDirection.ForeColor = colorDistanceToDirection;
			labelSpeed.Location = this.rcSpeed.Location;
			labelSpeed.Size = this.rcSpeed.Size;
			labelSpeed.Font = this.fontSpeed;
			labelSpeed.ForeColor = colorSpeed;
			labelComStatus.Location = this.rcComPortStatus.Location;
			labelComStatus.Size = this.rcComPortStatus.Size;
			labelComStatus.Font = this.fontComPort;
			labelComStatus.ForeColor = colorComPort;
			// The rotated-map image takes the navigating rectangle; in non-rotated mode OnActivate
			// sizes the map control to this same rectangle.
			transformableImage.Location = this.rcMapPointNavigating.Location;
			transformableImage.Size = this.rcMapPointNavigating.Size;
			ResumeLayout();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Unsubscribes from the controlling form and closes the map, marking it saved first so
			// closing does not see pending changes.
			if( disposing )
			{
				if (null != _controlForm)
					_controlForm.OnNavigationChange -= new ControllingForm.NavigationChangedEvent( OnNavigationChange );
				lock(axMappointControl)
				{
					if (axMappointControl.ActiveMap != null)
					{
						axMappointControl.ActiveMap.Saved = true;
						axMappointControl.CloseMap();
					}
				}
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(NavigationForm));
			this.axMappointControl = new AxMapPoint.AxMappointControl();
			this.panelDirectionalInfo = new System.Windows.Forms.Panel();
			this.labelDistanceTillDirection = new System.Windows.Forms.Label();
			this.labelDistanceLeft = new System.Windows.Forms.Label();
			this.labelDirections = new System.Windows.Forms.Label();
			this.labelInstruction = new System.Windows.Forms.Label();
			this.labelSpeed = new System.Windows.Forms.Label();
			this.pictureboxNavArrow = new System.Windows.Forms.PictureBox();
			this.labelComStatus = new System.Windows.Forms.Label();
			this.transformableImage = new PaintWithTransparency.TransformableImage();
			this.timerForParsing = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.axMappointControl)).BeginInit();
			this.panelDirectionalInfo.SuspendLayout();
			this.SuspendLayout();
			// 
			// axMappointControl
			// 
			this.axMappointControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.axMappointControl.Enabled = true;
			this.axMappointControl.Location = new System.Drawing.Point(8, 8);
			this.axMappointControl.Name = "axMappointControl";
			this.axMappointControl.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axMappointControl.OcxState")));
			this.axMappointControl.Size = new System.Drawing.Size(400, 480);
			this.axMappointControl.TabIndex = 0;
			this.axMappointControl.RouteAfterCalculate += new AxMapPoint._IMappointCtrlEvents_RouteAfterCalculateEventHandler(this.OnRouteAfterCalculate);
			// 
			// panelDirectionalInfo
			// 
			this.panelDirectionalInfo.BackColor = System.Drawing.Color.Transparent;
			this.panelDirectionalInfo.Controls.Add(this.labelDistanceTillDirection);
			this.panelDirectionalInfo.Controls.Add(this.labelDistanceLeft);
			this.panelDirectionalInfo.Controls.Add(this.labelDirections);
			this.panelDirectionalInfo.Controls.Add(this.labelInstruction);
			this.panelDirectionalInfo.Controls.Add(this.labelSpeed);
			this.panelDirectionalInfo.Controls.Add(this.pictureboxNavArrow);
			this.panelDirectionalInfo.Location = new System.Drawing.Point(416, 8);
			this.panelDirectionalInfo.Name = "panelDirectionalInfo";
			this.panelDirectionalInfo.Size = new System.Drawing.Size(360, 480);
			this.panelDirectionalInfo.TabIndex = 19;
			this.panelDirectionalInfo.Visible = false;
			this.panelDirectionalInfo.Paint += new PaintEventHandler(OnPaintDirectionalArrow);
			// 
			// labelDistanceTillDirection
			// 
			this.labelDistanceTillDirection.Font = new System.Drawing.Font("Arial Black", 26F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelDistanceTillDirection.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.labelDistanceTillDirection.Location = new System.Drawing.Point(184, 8);
			this.labelDistanceTillDirection.Name = "labelDistanceTillDirection";
			this.labelDistanceTillDirection.Size = new System.Drawing.Size(160, 152);
			this.labelDistanceTillDirection.TabIndex = 30;
			this.labelDistanceTillDirection.Text = "distance to turn";
			this.labelDistanceTillDirection.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// labelDistanceLeft
			// 
			this.labelDistanceLeft.Font = new System.Drawing.Font("Arial Black", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelDistanceLeft.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.labelDistanceLeft.Location = new System.Drawing.Point(8, 440);
			this.labelDistanceLeft.Name = "labelDistanceLeft";
			this.labelDistanceLeft.Size = new System.Drawing.Size(344, 32);
			this.labelDistanceLeft.TabIndex = 29;
			this.labelDistanceLeft.Text = "miles";
			this.labelDistanceLeft.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// labelDirections
			// 
			this.labelDirections.Font = new System.Drawing.Font("Arial Black", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelDirections.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.labelDirections.Location = new System.Drawing.Point(8, 168);
			this.labelDirections.Name = "labelDirections";
			this.labelDirections.Size = new System.Drawing.Size(344, 208);
			this.labelDirections.TabIndex = 28;
			this.labelDirections.Text = "next direction is";
			this.labelDirections.Click += new EventHandler(labelDirections_Click);
			// 
			// labelInstruction
			// 
			this.labelInstruction.Font = new System.Drawing.Font("Arial Black", 6F, System.Drawing.FontStyle.Bold);
			this.labelInstruction.Location = new System.Drawing.Point(0, 416);
			this.labelInstruction.Name = "labelInstruction";
			this.labelInstruction.Size = new System.Drawing.Size(128, 16);
			this.labelInstruction.TabIndex = 3;
			this.labelInstruction.Visible = false;
			// 
			// labelSpeed
			// 
			this.labelSpeed.Font = new System.Drawing.Font("Arial Black", 28F, System.Drawing.FontStyle.Bold);
			this.labelSpeed.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.labelSpeed.Location = new System.Drawing.Point(136, 384);
			this.labelSpeed.Name = "labelSpeed";
			this.labelSpeed.Size = new System.Drawing.Size(216, 48);
			this.labelSpeed.TabIndex = 2;
			this.labelSpeed.Text = "0";
			this.labelSpeed.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// pictureboxNavArrow
			// 
			this.pictureboxNavArrow.Location = new System.Drawing.Point(8, 8);
			this.pictureboxNavArrow.Name = "pictureboxNavArrow";
			this.pictureboxNavArrow.Size = new System.Drawing.Size(150, 150);
			this.pictureboxNavArrow.TabIndex = 5;
			this.pictureboxNavArrow.TabStop = false;
			// 
			// labelComStatus
			// 
			this.labelComStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.labelComStatus.Font = new System.Drawing.Font("Arial Black", 6F);
			this.labelComStatus.Location = new System.Drawing.Point(344, 496);
			this.labelComStatus.Name = "labelComStatus";
			this.labelComStatus.Size = new System.Drawing.Size(152, 16);
			this.labelComStatus.TabIndex = 28;
			// 
			// transformableImage
			// 
			this.transformableImage.Angle = 0;
			this.transformableImage.Image = null;
			this.transformableImage.Location = new System.Drawing.Point(8, 8);
			this.transformableImage.Name = "transformableImage";
			this.transformableImage.Size = new System.Drawing.Size(400, 480);
			this.transformableImage.TabIndex = 29;
			this.transformableImage.Visible = false;
			// 
			// timerForParsing
			// 
			this.timerForParsing.Tick += new System.EventHandler(this.OnParseTimer);
			// 
			// NavigationForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 23F);
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(111)), ((System.Byte)(88)), ((System.Byte)(63)));
			this.ClientSize = new System.Drawing.Size(794, 594);
			this.ControlBox = false;
			this.Controls.Add(this.labelComStatus);
			this.Controls.Add(this.panelDirectionalInfo);
			this.Controls.Add(this.axMappointControl);
			this.Controls.Add(this.transformableImage);
			this.Font = new System.Drawing.Font("Arial Black", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "NavigationForm";
			this.ShowInTaskbar = false;
			this.Text = "Navigation";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnNavigationFormClosing);
			this.Load += new System.EventHandler(this.OnLoadForm);
			this.Activated += new System.EventHandler(this.OnActivate);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			this.Deactivate += new System.EventHandler(this.OnDeactivate);
			((System.ComponentModel.ISupportInitialize)(this.axMappointControl)).EndInit();
			this.panelDirectionalInfo.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// Runs when MapPoint finishes a route: hides the itinerary, caches steps and their
		/// lengths, resets progress and switches into navigating mode.
		/// </summary>
		private void OnRouteAfterCalculate(object sender, _IMappointCtrlEvents_RouteAfterCalculateEvent e)
		{
			lock(axMappointControl)
			{
				axMappointControl.PaneState = GeoPaneState.geoPaneNearbyPlaces;
				axMappointControl.ItineraryVisible = false;
				this.iCurrentDirection = -1;
				this._rgfpDistances = null;
				_directions = axMappointControl.ActiveMap.ActiveRoute.Directions;
				// Sized Count+1 so a Direction.Index equal to Count still fits.
				_rgfpDistances = new double[_directions.Count+1];
				foreach(MapPoint.Direction dir in _directions)
					this._rgfpDistances[dir.Index] = dir.Distance;
				panelDirectionalInfo.Invalidate(true);
				this.bNavigating = true;
				// Called directly so the layout switches to navigating mode at once, without
				// waiting for the form to be re-activated.
				OnActivate(null,null);
				// Zooms in _nAfterRouteMapZoom steps from the zoom level the map had when the
				// route finished.
				for(int i=0; i<_nAfterRouteMapZoom; i++)
					axMappointControl.ActiveMap.ZoomIn();
			}
		}

		/// <summary>
		/// Refreshes the rotated view by copying the map picture through the clipboard into
		/// transformableImage; does nothing while the form is hidden.
		/// </summary>
		private void PaintRotatedMap()
		{
			if (Visible)
			{
				lock(axMappointControl)
				{
					// CopyMap places the current map picture on the clipboard, which is read back
					// just below.
					axMappointControl.ActiveMap.CopyMap();

					if (null != Clipboard.GetDataObject())
					{
						IDataObject clipBoard = Clipboard.GetDataObject();
						if (clipBoard.GetDataPresent(DataFormats.Bitmap))
						{
							// Each refresh makes a new Image, so the previous one is disposed to
							// release its GDI resources.
							if (null != transformableImage.Image)
								transformableImage.Image.Dispose();
							transformableImage.Image = (Image) clipBoard.GetData(DataFormats.Bitmap, true);
						}
						else
						{
							// Mono's clipboard hands no bitmap back, so the map control draws itself.
							Bitmap map = new Bitmap(axMappointControl.Width, axMappointControl.Height);
							axMappointControl.DrawToBitmap(map, new Rectangle(Point.Empty, map.Size));
							if (null != transformableImage.Image)
								transformableImage.Image.Dispose();
							transformableImage.Image = map;
						}
					}
				}
			}
		}

		#region Controls
		/// <summary>
		/// Zooms one step and recentres on the current position, then refreshes the rotated copy if
		/// that view is in use.
		/// </summary>
		private void OnZoomIn()
		{
			lock(axMappointControl)
			{
				axMappointControl.ActiveMap.ZoomIn();
				if (null != pushpinCurrentLocation)
					axMappointControl.ActiveMap.Location = pushpinCurrentLocation.Location;
				if (bNavigating && this.bUseWindowRotation)
				{
					PaintRotatedMap();
				}
			}
		}

		private void OnZoomOut()
		{
			lock(axMappointControl)
			{
				axMappointControl.ActiveMap.ZoomOut();
				if (null != pushpinCurrentLocation)
					axMappointControl.ActiveMap.Location = pushpinCurrentLocation.Location;
				if (bNavigating && this.bUseWindowRotation)
				{
					PaintRotatedMap();
				}
			}
		}


		/// <summary>
		/// Lets the user pick one of several search matches, shows it on the map and returns it;
		/// returns null if the dialog is cancelled or nothing is selected.
		/// </summary>
		private MapPoint.Location ChooseMapPointLocation(FindResults findres)
		{
			string[] items = new string[findres.Count];
			int i=0;
			MapPoint.Location loc = null;
			foreach( MapPoint.Location location in findres )
			{
				items[i++] = location.Name;
			}
			ChooseItem choosePlace = new ChooseItem();
			choosePlace.SingleSelect = true;
			choosePlace.Items = items;
			choosePlace.Text = "Please pick from these possible matches";
			if (DialogResult.OK == choosePlace.ShowDialog())
			{

				if (null != choosePlace.SelectedItems && choosePlace.SelectedItems.Count>0 )
				{
					
					foreach( MapPoint.Location location in findres )
					{
						// loc is assigned before the name test, so the value returned is whichever
						// location the loop stopped on; with duplicate names the first match wins.
						loc = location;
						if (choosePlace.SelectedItems.ContainsKey(location.Name))
						{
							location.GoTo();
							// Locations that can be highlighted are highlighted in place; others
							// get a highlighted pushpin named "Found A".
							if (location.IsHighlightable)
							{
								location.Highlight=true;
								break;
							}
							else
							{
								MapPoint.Pushpin myPush = axMappointControl.ActiveMap.AddPushpin(location, location.Name);
								myPush.Highlight = true;
								myPush.Name = "Found A";
					
								break;
							}
						}
					}
				}
			}
			return loc;
		}

		/// <summary>
		/// Asks for a favourite by name, with autocomplete from the saved list, then routes to it;
		/// any exception ends the action silently.
		/// </summary>
		private void GoToMyPlace()
		{
			KeyScreen goToPlace = new KeyScreen();
			goToPlace.Text = "Which place";
			goToPlace.AutoComplete = true ;
			string[] _completionItems = new string[rgFavNavSpots.Count];
			for( int ii=0; ii<rgFavNavSpots.Count; ii++ )
				_completionItems[ii]=rgFavNavSpots[ii].strName;
			goToPlace.AutoCompleteStrings = _completionItems;
			if (DialogResult.OK == goToPlace.ShowDialog(this))
			{
				try
				{
					int nFav = -1;
					for( int iFav=0; iFav<rgFavNavSpots.Count; iFav++)
					{
						// Case-insensitive exact match on the name; the first favourite with that
						// name is used, and an unmatched entry does nothing.
						if ( string.Compare(goToPlace.EnteredText, rgFavNavSpots[iFav].strName,true)==0)
						{
							nFav = iFav;
							break;
						}
					}
					if (nFav < 0)
						return;
					FavouriteNavPoints fav = rgFavNavSpots[nFav];
					MapPoint.Location loc;
					MapPoint.Pushpin myPush;
					lock(axMappointControl)
					{
						// Favourites store degrees, turned back into a map location at altitude 0.
						loc = axMappointControl.ActiveMap.GetLocation(fav.lattitude, fav.longtitude, 0);
						loc.GoTo();
						myPush = axMappointControl.ActiveMap.AddPushpin(loc, fav.strName);
						myPush.Highlight=true;
						myPush.Name = fav.strName;
						if (null != loc)
						{
							destination = loc;
							MakeRoute();
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Free-text address search; the chosen match becomes the destination and a route is
		/// started.
		/// </summary>
		private void FindAddress()
		{
			KeyScreen gotoAddressForm = new KeyScreen();
			gotoAddressForm.Text = "Enter Address";
			if (DialogResult.OK == gotoAddressForm.ShowDialog(this))
			{
				lock(axMappointControl)
				{
					FindResults findres = axMappointControl.ActiveMap.FindResults(gotoAddressForm.EnteredText);
					if (null != findres && findres.Count>0)
					{
						MapPoint.Location loc = ChooseMapPointLocation(findres);
						if (null != loc)
						{
							destination = loc;
							MakeRoute();
						}
					}

				}
			}
		}

		/// <summary>
		/// Builds a two-waypoint route from the last GPS fix to destination; RouteAfterCalculate
		/// then turns navigation back on.
		/// </summary>
		private void MakeRoute()
		{
			try
			{
				if (!fMakingRoute)
				{
					fMakingRoute = true;
					lock(axMappointControl)
					{
						axMappointControl.ActiveMap.ActiveRoute.Clear();
						this._directions=null;
						// Needs both a destination and at least one GPS fix, because the start
						// point is built from dLat/dLong/dAlt of the last fix.
						if (null != destination && null!= pushpinCurrentLocation )
						{
							MapPoint.Location start = axMappointControl.ActiveMap.GetLocation(this.dLat, this.dLong, this.dAlt);
							if (null == pushpinStart)
								pushpinStart = axMappointControl.ActiveMap.AddPushpin(start, "Start");
							else
								pushpinStart.Location = start;
						
							// Navigation stays off until RouteAfterCalculate fires for the new
							// route, so the panel does not use stale steps.
							bNavigating = false;

							axMappointControl.ActiveMap.ActiveRoute.Waypoints.Add(pushpinStart, pushpinCurrentLocation.Name);
							axMappointControl.ActiveMap.ActiveRoute.Waypoints.Add(destination, destination.Name.ToString());
							axMappointControl.ActiveMap.ActiveRoute.Calculate();
						}
						fMakingRoute=false;
					}
				}
			}
			catch
			{
				// On any failure a fresh NavigationForm takes this form's place, inheriting the
				// destination so the route is rebuilt after its first GPS fix, and this form is
				// disposed.
				NavigationForm form = new NavigationForm();
				form.InitForm(_controlForm);
				form.destination = this.destination;
				form.Visible = true;
				_controlForm.ReplaceForm("Navigation", form);
				this.Dispose();
				fMakingRoute=false;
			}
		}

		/// <summary>
		/// Like FindAddress but searches place names; the chosen match becomes the destination.
		/// </summary>
		private void FindPlace()
		{
			KeyScreen gotoPlaceForm = new KeyScreen();
			gotoPlaceForm.Text = "Enter place name";
			if (DialogResult.OK == gotoPlaceForm.ShowDialog(this))
			{
				lock(axMappointControl)
				{
					FindResults findres = axMappointControl.ActiveMap.FindPlaceResults(gotoPlaceForm.EnteredText);
					if (null != findres && findres.Count>0)
					{
						MapPoint.Location loc = ChooseMapPointLocation(findres);
						if (null != loc)
						{
							destination = loc;
							MakeRoute();
						}
					}
				}
			}
		}


		/// <summary>
		/// Saves the current GPS position under a user-given name; the menu enables this only once
		/// a position pushpin exists.
		/// </summary>
		private void SaveCurrent()
		{
			KeyScreen gotoPlaceForm = new KeyScreen();
			gotoPlaceForm.Text = "Enter a name";
			FavouriteNavPoints fav = new FavouriteNavPoints();
			if (DialogResult.OK == gotoPlaceForm.ShowDialog(this))
			{
				fav.strName = gotoPlaceForm.EnteredText;
				
				lock(axMappointControl)
					CalcPos(axMappointControl.ActiveMap, pushpinCurrentLocation.Location, out fav.lattitude, out fav.longtitude);
				rgFavNavSpots.Add(fav);
				SaveFile(_strFile);
			}
		}

		/// <summary>
		/// Saves the destination as a favourite; the menu enables this only when a destination is
		/// set.
		/// </summary>
		private void SaveDestination()
		{
			KeyScreen gotoPlaceForm = new KeyScreen();
			gotoPlaceForm.Text = "Enter a name";
			FavouriteNavPoints fav = new FavouriteNavPoints();
			if (DialogResult.OK == gotoPlaceForm.ShowDialog(this))
			{
				fav.strName = gotoPlaceForm.EnteredText;

				lock(axMappointControl)
					CalcPos(axMappointControl.ActiveMap, destination, out fav.lattitude, out fav.longtitude);
				rgFavNavSpots.Add(fav);
				SaveFile(_strFile);
			}
		}

		private void PrintOutDirections(MapPoint.Directions directions)
		{
			foreach (MapPoint.Direction _dir in directions)
			{
				System.Diagnostics.Debug.WriteLine(_dir.Instruction);
			}
		}

		private void OnHome()
		{
			_controlForm.SwitchTo("main");
		}

		double Arccos(double x)
		{
			if (x == 1.0) return 0.0;
			return Math.Atan(-x/Math.Sqrt(-x * x + 1)) + 2 * Math.Atan(1);
		}

		MapPoint.Location locNorthPole = null;
		MapPoint.Location locSantaCruz;
		double dblHalfEarth;
		double dblQuarterEarth;

		/// <summary>
		/// Works out degrees for a location from great-circle distances: to the North Pole for
		/// latitude and, by the spherical law of cosines, along its latitude for longitude.
		/// </summary>
		private void CalcPos(Map objMap, MapPoint.Location locX, out double dblLat, out double dblLon)
		{
			// Reference points and pole-to-pole distance are measured once, on first call, in the
			// map's own distance units.
			if (null == locNorthPole)
			{
				this.locNorthPole = objMap.GetLocation(90, 0, 0);
				this.locSantaCruz = objMap.GetLocation(0, -90, 0);
				this.dblHalfEarth = objMap.Distance(locNorthPole, objMap.GetLocation(-90, 0, 0));
				this.dblQuarterEarth = dblHalfEarth/2;

			}

			// Latitude in proportion to distance from the pole: a point half of dblHalfEarth from
			// the pole gives 90 - 180*0.5 = 0.
			dblLat = 90 - (180 * (objMap.Distance(locNorthPole, locX)/dblHalfEarth));
			
			double Distance;
			double dLatRad;
			Distance = objMap.Distance(objMap.GetLocation(dblLat,0,0), locX);
			dLatRad = dblLat / 180*Math.PI;
			// The central angle is Distance*PI/dblHalfEarth; acos of (cos c - sin^2 lat)/cos^2 lat
			// gives |longitude|. Example: lat 0 and c = PI/2 give acos(0) = 90 degrees.
			dblLon = 180*Math.Acos((Math.Cos(Distance*2*Math.PI/(2* dblHalfEarth))-Math.Sin(dLatRad)*Math.Sin(dLatRad))/(Math.Cos(dLatRad)*Math.Cos(dLatRad)))/Math.PI;
			// acos only gives 0..180, so the sign comes from the reference point at (0, -90):
			// points within a quarter of the globe's circumference of it are west, negative.
			if (objMap.Distance(locSantaCruz, locX) < dblQuarterEarth)
				dblLon = -dblLon;
			
		}
		#endregion
	
		#region Navigation
		/// <summary>
		/// Picks the layout on each activation: navigating layout when a calculated route exists,
		/// otherwise the full map view; then re-enables the GPS port.
		/// </summary>
		protected override void OnActivate(object sender, EventArgs e)
		{
			base.OnActivate (sender, e);
			try
			{
				lock(axMappointControl)
				{
					if (bInitialised && 
						null != axMappointControl.ActiveMap.ActiveRoute && 
						axMappointControl.ActiveMap.ActiveRoute.IsCalculated
						)
					{
						if (bUseWindowRotation)
						{
							// In rotation mode the real map is moved off-screen and enlarged; only
							// its bitmap copy in transformableImage is seen.
							axMappointControl.Left=900;
							axMappointControl.Top=900;
							axMappointControl.Width=620;
							axMappointControl.Height=620;
							panelDirectionalInfo.Visible = true;
							transformableImage.Visible = true;
						}
						else
						{
							// Without rotation the live map sits where the rotated image would be,
							// beside the directions panel.
							axMappointControl.Width=transformableImage.Width;
							axMappointControl.Height=transformableImage.Height;
							axMappointControl.Top = transformableImage.Top ;
							axMappointControl.Left = transformableImage.Left;
							panelDirectionalInfo.Visible = true;
						}
					}
					else
					{
						// No calculated route: browsing layout with the live map at the viewing
						// rectangle and the directions panel hidden.
						transformableImage.Visible = false;
						axMappointControl.Location = rcMapPointViewing.Location;
						axMappointControl.Size= rcMapPointViewing.Size;
						axMappointControl.Visible = true;
						panelDirectionalInfo.Visible = false;
					}
				}
			}
			catch (Exception)
			{
			}

			try
			{
				if (null!=GPSParser)
					GPSParser.PortEnabled = true;
				this.TopMost = true;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Finds the route step being driven toward, scanning from the last known step until
		/// distances to step points start rising; returns its index minus one or -1. Example from
		/// step 3 with distances 2.0, 0.5, 1.2: returns 4, dirCurrent is step 5, fpCurMin 0.5,
		/// fpDistToNext 1.2.
		/// </summary>
		private int GetCurrentDirection(int nLastKnownCurrent, out Direction dirCurrent, out double fpCurMin, out double fpDistToNext)
		{
			int nCurDirection = -1;
			dirCurrent = null;
			fpCurMin = 99999.0;
			fpDistToNext = 0.0;
			try
			{
				lock(this)
				{
					bool fGotCurrent = false;
					double fpLastDist = Double.MaxValue;
					foreach(MapPoint.Direction _dir in _directions)
					{
						// Steps before the last known one are skipped, so progress along the route
						// only moves forward.
						if (_dir.Index >= nLastKnownCurrent)
						{
							try
							{
								double dfpDistToPoint = _dir.DistanceTo(pushpinCurrentLocation.Location);

								// fGotCurrent means the previous step was a new closest point, so
								// this step is the next one ahead.
								if (fGotCurrent)
								{

									dirCurrent = _dir;
									fGotCurrent = false;

									nCurDirection = _dir.Index-1;
								
									fpDistToNext = dfpDistToPoint;

								}
								// Distances still falling mark a new closest step; once they rise
								// above the previous distance the scan stops.
								if (dfpDistToPoint < fpCurMin)
								{
									fpCurMin = dfpDistToPoint;
									fGotCurrent = true;
								}
								else if (dfpDistToPoint > fpLastDist)
									break;

								// Errors from one step's distance are swallowed so the scan
								// continues with the next step.
								fpLastDist = dfpDistToPoint;
							}
							catch 
							{
							}
						}
					}
					// No step ahead, or closest step 0.7 or more away, is taken as off-route and a
					// new route is requested.
					if (null == dirCurrent || fpCurMin >= 0.7)
					{
						if (null != this.destination && null!= pushpinCurrentLocation )
							MakeRoute();
					}
				}
			}
			catch (Exception)
			{
			}
			return nCurDirection;
		}

		/// <summary>
		/// Maps a route action to one of the five arrows; geoActionStart gives null, and unknown
		/// actions fall back to straight.
		/// </summary>
		private Image ImageForDirection(GeoDirectionAction action)
		{
			Image image = null;
			switch(action)
			{
				case GeoDirectionAction.geoActionContinueLeft:
					image = rgimageDirection[(int)ArrowImage.AI_Veer_Left];
					break;

				case GeoDirectionAction.geoActionTurnLeft:
					image = rgimageDirection[(int)ArrowImage.AI_Left];
					break;

				case GeoDirectionAction.geoActionContinueRight:
					image = rgimageDirection[(int)ArrowImage.AI_Veer_Right];
					break;
				
				case GeoDirectionAction.geoActionTurnRight:
				case GeoDirectionAction.geoActionEnterRoundaboutRight:
					image = rgimageDirection[(int)ArrowImage.AI_Right];
					break;

				case GeoDirectionAction.geoActionEnterRoundaboutHardLeft:
					image = rgimageDirection[(int)ArrowImage.AI_Veer_Left];
					break;

				case GeoDirectionAction.geoActionEnterRoundaboutHardRight:
					image = rgimageDirection[(int)ArrowImage.AI_Veer_Right];
					break;

				case GeoDirectionAction.geoActionEnterRoundaboutStraight:
				case GeoDirectionAction.geoActionContinue:
					image = rgimageDirection[(int)ArrowImage.AI_Straight];
					break;

				case GeoDirectionAction.geoActionStart:
					break;

				case GeoDirectionAction.geoActionStraightenRoute:
				case GeoDirectionAction.geoActionRecalculate:
				case GeoDirectionAction.geoActionArrive:
				default:
					image = rgimageDirection[(int)ArrowImage.AI_Straight];
					break;
			}
			return image;
		}
		#endregion
		/// <summary>
		/// Paint handler of the directions panel: updates progress, the arrow and the labels, and
		/// speaks the instruction when near the turn; any exception is swallowed.
		/// </summary>
		private void OnPaintDirectionalArrow(
			object sender,	PaintEventArgs e 
			)
		{
			Image image = null;
			Direction theDir =null;
			try
			{
				int nCurDirection;
				double fpCurMin;
				double fpDistToNext;
				nCurDirection = GetCurrentDirection(iCurrentDirection, out theDir, out fpCurMin, out fpDistToNext);
				if (nCurDirection != -1 )
				{
					iCurrentDirection = nCurDirection;
					lock(this)
					{
						double fpRemaining=0;
						// Sums lengths of the steps after the current one; the distance to the
						// next step point is added later. Example: remaining steps 2.0 and 1.5
						// plus 0.4 gives "3.9 Miles left".
						for(int i=this.iCurrentDirection+1; i<_rgfpDistances.Length; i++)
							fpRemaining += _rgfpDistances[i];
						// Labels are updated only when the closest step point is within 1.0 unit.
						if (theDir != null && fpCurMin < 1.0)
						{
							labelInstruction.Text = theDir.Action.ToString();
							if ( theDir != _dirLastPainted )
							{
								image = ImageForDirection(theDir.Action);
								pictureboxNavArrow.Image = image;
								_dirLastPainted = theDir;
							}
					
							
							StringBuilder formatDistance = new StringBuilder();
							string strUnit = null;
							string strfmtNoDecimals="0.0";
							fpRemaining += fpDistToNext;
							bool fFeet=false;
							// Beyond 5.0 units from the next step the actual instruction is
							// replaced by a generic continue message.
							if (fpDistToNext < 5.0)
								labelDirections.Text = theDir.Instruction;
							else
								labelDirections.Text = "Continue on this road";
							if (!this._bMetric)
							{
								strUnit = "Miles";
								// Under 0.3 miles the distance is shown in whole feet: 0.25 miles
								// becomes "in 1320 Feet".
								if (fpDistToNext < 0.3)
								{
									fpDistToNext = fpDistToNext * 5280;
									strUnit = "Feet";
									strfmtNoDecimals = "0";
									fFeet = true;
								}
							}
							else
							{
								strUnit = "Kilometers";
								// Under 1 km the distance is shown in whole metres: 0.4 km becomes
								// "in 400 Meters".
								if (fpDistToNext < 1.0)
								{
									fpDistToNext=fpDistToNext*1000.0;
									strUnit = "Meters";
									strfmtNoDecimals = "0";
									fFeet = true;
								}
							} 

							formatDistance.AppendFormat("in {0} {1}", fpDistToNext.ToString(strfmtNoDecimals),strUnit);
							labelDistanceTillDirection.Text = formatDistance.ToString();

							formatDistance = new StringBuilder();
							// Remaining distance always shows one decimal in the main unit, even
							// when the turn distance is in feet or metres.
							formatDistance.AppendFormat("{0} {1} left", fpRemaining.ToString("0.0"),(this._bMetric?"Km":"Miles"));
							labelDistanceLeft.Text = formatDistance.ToString();

							if (this.bUseVoiceOutput )
							{
								// Speech fires only in the short-distance range and only when the
								// instruction differs from the one last spoken.
								if ( fFeet && (_strLastDirectionSpoken != theDir.Instruction ))
								{
									_strLastDirectionSpoken = theDir.Instruction;
									
									string strDelim = " ,.:-";
									char[] delim = strDelim.ToCharArray();
									// Lowercases, splits on space and punctuation, and swaps each
									// token using _hashDirections: "Turn left onto Main St."
									// becomes "turn left onto main street ".
									string[] tokens = _strLastDirectionSpoken.ToLower().Split(delim);
									StringBuilder msg = new StringBuilder();
									foreach(string token in tokens)
									{
										if (_hashDirections.ContainsKey(token))
										{
											msg.Append((string)_hashDirections[token]);
										}
										else
											msg.Append(token);
										msg.Append(" ");
									}
									// Playback is paused around Speak, which is called with flags
									// 0 and returns when speaking finishes.
									_controlForm.PushPause();
									uint uStreamNumber;
									_voice.Speak(msg.ToString(), 0, out uStreamNumber);
									_controlForm.PopPause();
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}
		#region UI EventHandlers
		#region GPS Events
		/// <summary>
		/// Closing stops GPS input and saves the favourites list.
		/// </summary>
		private void OnNavigationFormClosing(object sender, CancelEventArgs e)
		{
			try { GPSParser.PortEnabled = false; } catch (Exception) { }
			SaveFile(_controlForm.GetAppDataPath()+"\\navfavs.xml");
		}

		/// <summary>
		/// Handles a GPS fix: throttles by _nGPSDelay, stores the position in degrees, moves or
		/// creates the "me" pushpin, and triggers a panel repaint.
		/// </summary>
		private void GPSParser_OnGpsFix(GpsToolsNET.GpsFix objFix)
		{
			DateTime dtNow = DateTime.Now;

			TimeSpan tsLast = dtNow - dt_LastFix;
			// Rejected fixes do not update dt_LastFix, so the next fix after the delay is
			// accepted.
			if (tsLast.TotalSeconds < _nGPSDelay ) 
				return;

			lock(this)
			{
				dt_LastFix = dtNow;
				GpsToolsNET.Position objPosition = objFix.Position;

				// The parser reports radians; the rest of the form and MapPoint use degrees.
				dLat  = objPosition.LatitudeRads * (180 / System.Math.PI);
				dLong = objPosition.LongitudeRads * (180 / System.Math.PI);
			
				// Latitude and longitude are stored for every accepted fix, but altitude and the
				// map are updated only for FixType 2 or higher.
				if (objFix.FixType >= 2)
				{
					dAlt = objPosition.Altitude(0);

					// Move the pushpin
					//
					lock(axMappointControl)
					{
						MapPoint.Location location = axMappointControl.ActiveMap.GetLocation(dLat, dLong, dAlt);
						if (null!=pushpinCurrentLocation)
							pushpinCurrentLocation.Location = location;
						else
						{ 
							// The first fix creates the pushpin and tries to route, so a
							// destination chosen before any fix is routed once the position is
							// known.
							pushpinCurrentLocation = axMappointControl.ActiveMap.AddPushpin( location, "me" );
							MakeRoute();
						}

						if (null != pushpinCurrentLocation && this.Visible)
						{
								pushpinCurrentLocation.Symbol = 82;
				
							pushpinCurrentLocation.Highlight = true;
							pushpinCurrentLocation.GoTo();
						}
						// Invalidating the panel is what runs GetCurrentDirection and the label
						// updates in OnPaintDirectionalArrow.
						panelDirectionalInfo.Invalidate(true);
						if (this.bUseWindowRotation)
						{
							PaintRotatedMap();
						}
					}
				}
			}
		}

		/// <summary>
		/// While navigating, shows speed and in rotation mode turns the map image so the heading
		/// points up.
		/// </summary>
		private void GPSParser_OnMovement (GpsToolsNET.Movement objMove)
		{
			if (bNavigating)
			{
				lock(this)
				{
					labelSpeed.Text = objMove.Speed(3).ToString("0.0mph");
					// The image angle is 360 minus the heading; example: heading 90 gives 270, and
					// a current angle of 268 is within 3 degrees so it is left unchanged.
					double dAngleDiff = Math.Abs(transformableImage.Angle - (360 - objMove.Heading));
					// Rotation needs speed above 2 and a change of more than 3 degrees, so it does
					// not jitter at low speed or with small heading changes.
					if ( bUseWindowRotation && dAngleDiff > 3 && objMove.Speed(3) > 2)
					{
						transformableImage.Angle = 360- (int)objMove.Heading ;
					}
				}
			}
		}

		/// <summary>
		/// Shows port and baud rate once valid NMEA data arrives, and a connecting message
		/// otherwise.
		/// </summary>
		private void GPSParser_OnComStatus (GpsToolsNET.ComStatus objComStatus)
		{
			if ( objComStatus.ValidNmea )
			{ 
				int iBaud = objComStatus.BaudRate;
				short sPort = objComStatus.ComPort;
				labelComStatus.Text = "GPS OK! COM"+sPort.ToString()+", "+iBaud.ToString();
			}
			else
			{
				labelComStatus.Text = "Trying to connect...";
			}
		}
		#endregion
		#endregion
	
		/// <summary>
		/// Drops the destination and route; the caller then re-runs OnActivate to go back to the
		/// browsing layout.
		/// </summary>
		private void CancelNavigation()
		{
			lock(axMappointControl)
			{
				destination = null;
				axMappointControl.ActiveMap.ActiveRoute.Clear();
				this.bNavigating = false;
			}
		}

		/// <summary>
		/// Shows the navigation menu; EnableItems and MenuItems match by position, and ClickedItem
		/// is an index into both.
		/// </summary>
		private void OnMenu()
		{
			TouchMenu shortCutMenu = new TouchMenu();
			shortCutMenu.Text = "Navigation Menu";
			shortCutMenu.MenuItems = new string[]{	"Go to address", 
													 "Go to place name", 
													 "Go to my places", 
													 "Save current location",
													 "Save current destination",
													 "Recalculate", 
													 "Stop navigating"};
			// Favourites need a non-empty list, saving needs a position or destination, and the
			// last two items need active navigation.
			shortCutMenu.EnableItems = new bool[]{	true, 
													true,
													this.rgFavNavSpots.Count>0,
													(pushpinCurrentLocation!=null),
													(destination!=null),
													this.bNavigating,
													this.bNavigating};
			shortCutMenu.ShowFlags = 0x00040008u;

			if (System.Windows.Forms.DialogResult.OK == shortCutMenu.ShowDialog())
				switch(shortCutMenu.ClickedItem)
				{
					case 0:
						FindAddress();
						break;
					case 1:
						FindPlace();
						break;
					case 2:
						GoToMyPlace();
						break;
					case 3:
						SaveCurrent();
						break;
					case 4:
						SaveDestination();
						break;
					case 5:
						// Recalculate rebuilds the route from the latest fix, only when both ends
						// are known.
						if (null!=destination && null!= pushpinCurrentLocation )
							MakeRoute();
						break;
					case 6:
						CancelNavigation();
						OnActivate(null, null);
						break;
					default:
						break;
				}			
		}

		protected override void OnDeactivate(object sender, EventArgs e)
		{
			base.OnDeactivate (sender, e);
		}

		/// <summary>
		/// Dispatches a release on the hotspot the base form tracked, matched case-insensitively;
		/// media keys go to the controlling form.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);


			if ( _hotspotOn != null )
			{
				switch ( _hotspotOn.Name.ToLower() )
				{
					case "zoomin":
						OnZoomIn();
						break;
					case "zoomout":
						OnZoomOut();
						break;
					case "menu":
						OnMenu();
						break;
					case "home":
						OnHome();
						break;
					case "mute":
						_controlForm.Mute();
						break;
					case "next":
						_controlForm.NextTrack();
						break;
					case "prev":
						_controlForm.PrevTrack();
						break;
					case "volumeup":
						_controlForm.VolumeUp();
						break;
					case "volumedown":
						_controlForm.VolumeDown();
						break;
					case "shuffle":
						_controlForm.Shuffle();
						break;
					case "playpause":
						_controlForm.PlayPause();
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Loads the five arrow images and applies the start zoom; any failure silently skips all
		/// later steps, including the zoom.
		/// </summary>
		private void OnLoadForm(object sender, EventArgs e)
		{
			try
			{
				rgimageDirection[(int)ArrowImage.AI_Straight] = Image.FromFile(fileNavStraightArrow);
				rgimageDirection[(int)ArrowImage.AI_Veer_Left] = Image.FromFile(fileNavVeerLeft);
				rgimageDirection[(int)ArrowImage.AI_Left] = Image.FromFile(fileNavLeftArrow);
				rgimageDirection[(int)ArrowImage.AI_Veer_Right] = Image.FromFile(fileNavVeerRight);
				rgimageDirection[(int)ArrowImage.AI_Right] = Image.FromFile(fileNavRightArrow);
				// Map zooming

				lock(axMappointControl)
				{
					// Zooms in _nStartMapZoom steps from the map's default level.
					for(int i=0; i<this._nStartMapZoom; i++)
						axMappointControl.ActiveMap.ZoomIn();
				}
			}
			catch (Exception)
			{
			}
		}

		private void labelDirections_Click(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// Writes the favourites list with the SOAP formatter, replacing the file; a failure is
		/// shown to the user rather than thrown.
		/// </summary>
		private void SaveFile(string strFilename)
		{
			try
			{
				IFormatter formatter = new SoapFormatter();
				using (Stream stream = new FileStream(strFilename, FileMode.Create, FileAccess.Write, FileShare.None))
					formatter.Serialize(stream, rgFavNavSpots);
			}
			catch (Exception e)
			{
				ErrorReport dlg = new ErrorReport();
				dlg.MessageText = "Failed to save your places.\r\n" + e.Message;
				dlg.ShowDialog(this);
			}
		}

		/// <summary>
		/// Reads the favourites list; a missing, locked or unreadable file leaves an empty list so
		/// later code can rely on it being non-null.
		/// </summary>
		private void LoadFile(string strFile)
		{
			try
			{
				IFormatter formatter = new SoapFormatter();
				using (Stream stream = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.None))
					rgFavNavSpots = (System.Collections.Generic.List<FavouriteNavPoints>)formatter.Deserialize(stream);
			}
			catch (Exception)
			{
				rgFavNavSpots = new System.Collections.Generic.List<FavouriteNavPoints>();
			}
		}

		private void OnParseTimer(object sender, EventArgs e)
		{

		}
		
		/// <summary>
		/// Reads skin XML child nodes by case-insensitive name into layout fields and options, then
		/// applies settings and calls SkinChange.
		/// </summary>
		public override void ParseSkin(XmlNode nodeNav)
		{
			XmlNode node = nodeNav.FirstChild;
			while(null!=node)
			{
				// Nodes the base form understands are consumed first; unknown node names are
				// ignored.
				if (ParseBaseFormProps(node))
				{}
				else if (string.Compare(node.Name, "MapPointRegion", true) == 0)
				{
					if (string.Compare(node.InnerText, "North America", true) == 0)
						MapRegion = GeoMapRegion.geoMapNorthAmerica;
					else if (string.Compare(node.InnerText, "Europe", true) == 0)
						MapRegion = GeoMapRegion.geoMapEurope;
				}
				else if (string.Compare(node.Name, "NavOptions", true) == 0)
				{
					XmlAttribute attrPort = node.Attributes["Port"];
					// int.Parse throws on malformed attribute text, and that error leaves
					// ParseSkin.
					if (null != attrPort)
						NavPort = int.Parse(attrPort.InnerText);
					attrPort = node.Attributes["GPSDelay"];
					if (null != attrPort)
						this._nGPSDelay = int.Parse(attrPort.InnerText);
					attrPort = node.Attributes["StartMapZoom"];
					if (null != attrPort)
						this._nStartMapZoom = int.Parse(attrPort.InnerText);
					attrPort = node.Attributes["AfterRouteMapZoom"];
					if (null != attrPort)
						this._nAfterRouteMapZoom = int.Parse(attrPort.InnerText);
				}
				else if (string.Compare(node.Name, "NavArrows", true) == 0)
				{
					foreach(XmlAttribute attr in node.Attributes)
					{
						switch(attr.Name.ToUpper())
						{
							case "STRAIGHT":
								this.fileNavStraightArrow = attr.InnerText;
								break;
							case "LEFT":
								this.fileNavLeftArrow = attr.InnerText;
								break;
							case "VEERLEFT":
								this.fileNavVeerLeft = attr.InnerText;
								break;
							case "RIGHT":
								this.fileNavRightArrow = attr.InnerText;
								break;
							case "VEERRIGHT":
								this.fileNavVeerRight = attr.InnerText;
								break;
							case "RECT":
								RectangleConverter rc = new RectangleConverter();
								// RECT is parsed with the invariant rectangle converter, as
								// comma-separated x, y, width, height.
								this.rcNavArrow = (Rectangle) rc.ConvertFromInvariantString(attr.InnerText);
								break;
						}
					}
				}
				else if (string.Compare(node.Name, "HotSpots", true) == 0)
				{
					_controlForm.ParseHotSpots(node, this._hotspots);
				}
				else if (string.Compare(node.Name, "Directions", true) == 0)
				{
					_controlForm.ParseTextRect (node, out rcDirections, out fontDirections, out colorDirections);
				}
				else if (string.Compare(node.Name, "DistanceLeft", true) == 0)
				{
					_controlForm.ParseTextRect (node, out rcDistanceLeft, out fontDistanceLeft, out colorDistanceLeft);
				}
				else if (string.Compare(node.Name, "DistanceToDirection", true) == 0)
				{
					_controlForm.ParseTextRect (node, out rcDistanceToDirection, out fontDistanceToDirection, out colorDistanceToDirection);
				}
				else if (string.Compare(node.Name, "MapNavigating", true) == 0)
				{
					if (null != node.Attributes["rect"])
					{
						RectangleConverter rc = new RectangleConverter();
						this.rcMapPointNavigating = (Rectangle) rc.ConvertFromInvariantString(node.Attributes["rect"].InnerText);
					}
				}
				else if (string.Compare(node.Name, "MapViewing", true) == 0)
				{
					if (null != node.Attributes["rect"])
					{
						RectangleConverter rc = new RectangleConverter();
						this.rcMapPointViewing = (Rectangle) rc.ConvertFromInvariantString(node.Attributes["rect"].InnerText);
					}
				}
				else if (string.Compare(node.Name, "Speed", true) == 0)
				{
					_controlForm.ParseTextRect(node, out rcSpeed, out fontSpeed, out colorSpeed);
				}
				else if (string.Compare(node.Name, "DirectionsPanel", true) == 0)
				{
					if (null != node.Attributes["rect"])
					{
						RectangleConverter rc = new RectangleConverter();
						this.rcDirectionalPanel = (Rectangle) rc.ConvertFromInvariantString(node.Attributes["rect"].InnerText);
					}
				}
				else if (string.Compare(node.Name, "ComStatus", true) == 0)
				{
					_controlForm.ParseTextRect(node, out rcComPortStatus, out fontComPort, out colorComPort);
				}
				
				node = node.NextSibling;
			}
			// Voice and rotation options come from the controlling form's settings, not from the
			// skin.
			bUseVoiceOutput = _controlForm.formSettings.UseVoiceNavigation;
			bUseWindowRotation = _controlForm.formSettings.RotateMap;
			_voice.SetVolume((ushort)this._controlForm.formSettings.NavigationVolume);
			// Runs last so the rectangles, fonts and colours parsed above are applied to the
			// controls.
			SkinChange();
		}

		/// <summary>
		/// Sets the voice to the new volume and speaks a short sample so the level can be heard at
		/// once.
		/// </summary>
		private void OnNavigationChange( object sender, int newVolume )
		{
			_voice.SetVolume((ushort)newVolume);
			uint uStreamNumber;
			_voice.Speak("Sample voice", 0, out uStreamNumber);
		}
	}
}
