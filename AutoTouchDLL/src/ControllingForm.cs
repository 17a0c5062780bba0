/*
 * Runs the application's hidden controlling window. It builds the settings form, reads an XML skin
 * file that configures the main screen, loads plug-in page forms from assemblies, and switches
 * which page is visible. Playback requests (next, previous, shuffle, play/pause, pause push/pop,
 * mute) come in through public methods and are raised again as events for subscribers to act on.
 * Volume changes from the settings form are re-broadcast the same way. The constructor's order
 * matters: the settings form comes first because it supplies the skin file name, then LoadSkin
 * runs, then SwitchTo("main") shows the first page.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AutoTouchDLL 
{
    /// <summary>
    /// Minimizes itself and leaves the taskbar whenever it is activated, so what the user sees is
    /// whichever ATBase page _showingform holds.
    /// </summary>
    public class ControllingForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Designer container for components; it is disposed in Dispose when disposing is true.
        /// </summary>
        private System.ComponentModel.Container components;
        /// <summary>
        /// Static, so every form in the process reads the same background color; ParseTextRect
        /// falls back to colorForeground, not to this one.
        /// </summary>
        public static Color colorBackground = Color.FromArgb(111, 88, 63);

        // Foreground color - by default pure white/
        public static Color colorForeground = Color.FromArgb(255,255,255);

        // This is the current selected skin.
        public static string strSkinName;

        // This is the current selected night-skin.
        public static string strNightSkinName;

        // These are two simple graphics that might be used all over skin.
        public static string strFileUpArrow = "SelectUp.bmp";
        public static string strFileDownArrow = "SelectDown.bmp";

        // This is the window that shows all the buttons.
        private ATBase formMainScreen;

        // This is the application settings window.  It will keep volume and skin settings.
        public SettingsForm formSettings = null;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;

        // The plug-in pages loaded from the skin file.
        private Pages _pages;

        // The page that is currently shown.
        private ATBase _showingform;

        /// <summary>
        /// Used only by VolumeUp and VolumeDown to read and write the speaker level and mute flag.
        /// </summary>
        private SoundPlayer _soundplayer;

        #region Volume Events and Navigation Events
        // Prototype for the Volume change event.
        public delegate void MusicVolumeChangedEvent(object sender, int newVolume);

        // Handler for the Volume change event.
        public event MusicVolumeChangedEvent OnMusicVolumeChanged;

        // This routine is the notification from the settings form that the volume has changed.
        // Re-broadcast to all interested skins.
        private void OnMusicVolumeChange(object sender, int newvolume)
        {
            // With no subscribers the event field is null, and invoking it would throw, so the
            // re-broadcast is skipped.
            if (OnMusicVolumeChanged != null)
            {
                // Sender becomes this controller rather than the settings form, so subscribers
                // never see the settings form directly.
                OnMusicVolumeChanged(this, newvolume);
            }
        }

        // Prototype for the navigation volume change event.
        public delegate void NavigationChangedEvent(object sender, int newVolume);

        // Handler for the navigation volume change event.
        public event NavigationChangedEvent OnNavigationChange;

        // This routine is the notification from the setting form that the navigation volume has changed.
        // Re-brradcast to all interested skins.
        private void OnNavigationVolumeChange(object sender, int newvolume)
        {
            if (OnNavigationChange != null)
            {
                OnNavigationChange(this, newvolume);
            }
        }

        // Prototype for the Next Track event.
        public delegate void NextTrackEvent();

        // The next track event handler.
        public event NextTrackEvent OnNextTrack;

        // Users want to change to the next track.
        /// Ask the media player to perform that.
        public void NextTrack()
        {
            // Only forwards the request; the track change itself is done by whatever handler is
            // attached.
            if (OnNextTrack != null)
            {
                OnNextTrack();
            }
        }

        public delegate void PrevTrackEvent();

        // Handler for the previous track event.
        public event PrevTrackEvent OnPrevTrack; 

        // Users want to change to the previous track.
        /// Ask the media player to perform that.
        public void PrevTrack()
        {
            if (OnPrevTrack != null)
            {
                OnPrevTrack();
            }
        }

        public delegate void ShuffleEvent();

        // Handler for the shuffle event.
        public event ShuffleEvent OnShuffle; 

        // Users want to shuffle the tracks.
        /// Ask the media player to perform that.
        public void Shuffle()
        {
            if (OnShuffle != null)
            {
                OnShuffle();
            }
        }

        public delegate void PlayPauseEvent();

        public event PlayPauseEvent OnPlayPause;

        /// <summary>
        /// User requests to toggle between playing and not playing.
        /// </summary>
        public void PlayPause()
        {
            if (OnPlayPause != null)
            {
                OnPlayPause();
            }
        }

        public delegate void PushPauseEvent();

        public event PushPauseEvent OnPushPause;

        /// <summary>
        /// The user needs to pause the player temporarily.
        /// </summary>
        public void PushPause()
        {
            // This class keeps no pause count; whether repeated PushPause calls need as many
            // PopPause calls is up to the subscribers.
            if (OnPushPause != null)
            {
                OnPushPause();
            }
        }

        public delegate void PopPauseEvent();

        public event PopPauseEvent OnPopPause;

        /// <summary>
        /// Counterpart of PushPause; it forwards to OnPopPause subscribers with the same null
        /// check.
        /// </summary>
        public void PopPause()
        {
            if (OnPopPause != null)
            {
                OnPopPause();
            }
        }

        public delegate void MuteEvent();

        public event MuteEvent OnMute;

        /// <summary>
        /// User requests to toggle the mute state of the player.
        /// </summary>
        public void Mute()
        {
            if (OnMute != null)
            {
                OnMute();
            }
        }
        #endregion

        #region Fonts
        public static Font fontKeyboardLarge = new Font("Tahoma", 18, FontStyle.Bold);
        public static Font fontKeyboardSmall = new Font("Tahoma", 12, FontStyle.Bold);
        #endregion
        #region Public Methods
        /// <summary>
        /// Switch to a different page, and hide the old one.
        /// </summary>
        /// <param name="strFormName"></param>
        public void SwitchTo(string strFormName)
        {
            // Stays null when no name matches, and then the method does nothing.
            ATBase f = null;

            // "main" and "settings" are checked before the plug-in pages, case-insensitively, so a
            // page with either name is never reached through this method.
            if (String.Compare(strFormName, "main",true) == 0)
            {
                f = formMainScreen;
            }
            else if (String.Compare(strFormName, "settings",true) == 0)
            {
                f = formSettings;
            }
            else
            {
                // Linear search through the loaded pages; the first case-insensitive name match
                // wins.
                for (int n = 0; n < _pages.length; n++)
                {
                    if (String.Compare(_pages[n].Name, strFormName, true) == 0)
                    {
                        f = _pages[n].Form;
                        break;
                    }
                }
            }

            // Asking for the page already shown does nothing, so Show, Hide and the cursor check
            // are skipped.
            if (f != null && f != _showingform)
            {
                // The new page is shown before the old one is hidden.
                f.Show();
                if (_showingform != null)
                {
                    _showingform.Hide();
                }
                _showingform = f;
                // The cursor is hidden again after each successful switch while the settings
                // form's HideCursor is true.
                if (formSettings.HideCursor == true)
                {
                    Cursor.Hide();
                }
            }
        }

        /// <summary>
        /// False after the constructor fails to build the settings form or load the skin, or after
        /// a later SkinRefresh fails; callers should check it after construction.
        /// </summary>
        public bool Initialised
        {
            get
            {
                return bInited;
            }
        }

        /// <summary>
        /// Starts true and is only ever set to false; nothing sets it back.
        /// </summary>
        private bool bInited = true;
        /// <summary>
        /// Constructor.  Create the forms, hide the main form.
        /// </summary>
        public ControllingForm(ATBase formMainScreen) 
        {
            // Created first so that LoadSkin, SwitchTo and OnClosing can walk an empty collection
            // instead of null.
            _pages = new Pages();
            SplashScreen.ShowSplash();
            SplashScreen.SetStatusString("Reading modules");
            InitializeComponent();

            _soundplayer = new SoundPlayer();

            SplashScreen.SetStatusString("Creating main view");

            this.formMainScreen = formMainScreen;
            // Gives the main screen its back-reference to this controller before LoadSkin calls
            // its ParseSkin.
            formMainScreen.Controlling = this;

            // Create the volume control panel and the skin picker.
            try
            {
                SplashScreen.SetStatusString("Creating settings view");
                this.formSettings = new SettingsForm();
                // The settings form is initialised with this controller before the volume handlers
                // are attached below.
                this.formSettings.InitForm(this);
                // These subscriptions are what let OnMusicVolumeChange and
                // OnNavigationVolumeChange re-raise settings changes to the pages.
                this.formSettings.OnMusicChange += new SettingsForm.MusicVolumeChangedEvent(this.OnMusicVolumeChange);
                this.formSettings.OnNavigationChange += new SettingsForm.NavigationChangedEvent(this.OnNavigationVolumeChange);
            }
            catch (Exception e)
            {
                // Builds one text block: a heading line, the exception text, then a separated
                // stack trace section.
                System.Text.StringBuilder response = new System.Text.StringBuilder();

                response.AppendFormat("{0}\r\n{1}\r\n\r\nStack Trace\r\n===========\r\n\r\n{2}", 
                    "Failed to initialise the Settings Form.\r\n",
                    e.ToString(),
                    e.StackTrace.ToString());

                ErrorReport dlg = new ErrorReport();
                dlg.MessageText = response.ToString();
                dlg.ShowDialog(this);
                // The early return skips SplashScreen.Done and SwitchTo, so no page is shown; only
                // Initialised reports the failure.
                bInited = false;
                return;
            }
            // The skin path is read from the settings form, which is why that form must exist
            // before this point.
            SplashScreen.SetStatusString("Loading skin: " + formSettings.SkinFile);
            if (LoadSkin(formSettings.SkinFile) == false)
            {
                bInited = false;
                return;
            }

            SplashScreen.Done();

            // Shows the main screen; _showingform is null at this point, so nothing is hidden.
            SwitchTo("main");
        }
        /// <summary>
        /// Turn up the volume.
        /// </summary>
        public void VolumeUp()
        {
            // Reads the current level and mute flag together, so the mute state is written back
            // unchanged.
            bool mute = false;
            byte volume = 0;
            _soundplayer.GetVolume(SoundPlayer.ComponentType.DST_SPEAKERS, ref volume, ref mute);
            // Steps of 5 up to a cap: 245 becomes 250, 249 becomes 254, and 250 or above is left
            // alone, so the byte never wraps past 255.
            if (volume < 250)
            {
                volume += 5;
                _soundplayer.SetVolume(SoundPlayer.ComponentType.DST_SPEAKERS, volume, mute);
            }
        }

        /// <summary>
        /// Turn down the volume.
        /// </summary>
        public void VolumeDown()
        {
            bool mute = false;
            byte volume = 0;
            _soundplayer.GetVolume(SoundPlayer.ComponentType.DST_SPEAKERS, ref volume, ref mute);
            // Steps of 5 down: 10 becomes 5, 6 becomes 1, and 5 or below is left alone, so the
            // byte never wraps below 0.
            if (volume > 5)
            {
                volume -= 5;
                _soundplayer.SetVolume(SoundPlayer.ComponentType.DST_SPEAKERS, volume, mute);
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Get/SEt the daylight setting.
        /// </summary>
        public bool UseDaySkin
        {
            // Holds no state of its own; it reads and writes the settings form's value.
            get
            {
                return formSettings.UseDaySkin;
            }

            set
            {
                formSettings.UseDaySkin = value;
            }
        }
        #endregion
        /// <summary>
        /// Reloads the skin file named in the settings form, then tells the main screen to redraw.
        /// Pages already in _pages are not loaded again, but their skin sections are re-parsed.
        /// </summary>
        public void SkinRefresh()
        {
            if (LoadSkin(formSettings.SkinFile) == false)
            {
                bInited = false;
                return;
            }
            // Skipped when LoadSkin fails, because the method returns early.
            if (formMainScreen != null)
            {
                formMainScreen.SkinChange();
            }
        }
        #region Overrides
        /// <summary>
        /// Disposes the designer components when called from Dispose(), then lets the base form
        /// release its handle.
        /// </summary>
        protected override void Dispose (bool disposing) 
        {
            if (disposing) 
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-generated layout for the three labels, the window size, border and icon. It
        /// also attaches the Closing and Activated handlers that the rest of the class relies on.
        /// </summary>
        private void InitializeComponent() 
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ControllingForm));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(368, 24);
            this.label1.TabIndex = 0;
            this.label1.Text = "AutoTouch";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 40);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(368, 24);
            this.label2.TabIndex = 1;
            this.label2.Text = "by Jordan Pell";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label3.Location = new System.Drawing.Point(8, 104);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(368, 24);
            this.label3.TabIndex = 2;
            this.label3.Text = "Loading....";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ControllingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(5F, 13F);
            this.ClientSize = new System.Drawing.Size(384, 214);
            this.ControlBox = false;
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ControllingForm";
            this.Text = "AutoTouch";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
            this.Activated += new System.EventHandler(this.OnActivate);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Closing this controller closes the main screen and every loaded page form.
        /// </summary>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.formMainScreen.Close();

            for (int n = 0; n < _pages.length; n++)
            {
                _pages[n].Form.Close();
            }
        }

        /// <summary>
        /// When this window is activated, focus moves to the shown page and this window minimizes
        /// itself and leaves the taskbar.
        /// </summary>
        protected virtual void OnActivate(object sender, EventArgs e)
        {
            if (_showingform != null)
            {
                _showingform.Activate();
            }
            this.WindowState = FormWindowState.Minimized;
            this.ShowInTaskbar = false;
        }
        #endregion
        #region Skinning


        /// <summary>
        /// For each &lt;page&gt; child with name, ref and type attributes, loads the assembly at
        /// the ref path. It then looks for an ATBase subclass whose simple name matches type,
        /// ignoring case, builds it with its parameterless constructor, initialises it and adds it
        /// as a page. Other child elements are ignored.
        /// </summary>
        protected void ParsePagesData(System.Xml.XmlNode nodePages)
        {
            // Keeps the name of the page being loaded so the error message can name it; it is
            // reset only when a new page load starts.
            string strPage = null;

            for (System.Xml.XmlNode n = nodePages.FirstChild; n != null; n = n.NextSibling)
            {
                try
                {
                    if (String.Compare(n.Name, "page",true) == 0)
                    {
                        string strName = null;
                        string strRef = null;
                        string strType = null;
                        foreach (System.Xml.XmlAttribute a in n.Attributes)
                        {
                            switch (a.Name.ToLower())
                            {
                                case "name":
                                    strName = a.Value;
                                    break;
                                case "ref":
                                    strRef = a.Value;
                                    break;
                                case "type":
                                    strType = a.Value;
                                    break;
                            }
                        }

                        Page p;
                        // A page whose name is already loaded is skipped, so duplicate <page>
                        // entries and later skin reloads do not load the assembly again.
                        p = _pages[strName];

                        if (p == null)
                        {
                            p = new Page();
                            p.Name = strName;
                            p.Dll = strRef;
                            p.Type = strType;
                            strPage = strName;
                            System.Reflection.Assembly assem = System.Reflection.Assembly.LoadFrom(p.Dll);
                            if (assem != null)
                            {
                                foreach (Type t in assem.GetTypes())
                                {
                                    // IsSubclassOf excludes ATBase itself, so only derived page
                                    // types can match.
                                    if (t.IsSubclassOf(typeof(AutoTouchDLL.ATBase)) && String.Compare(t.Name, p.Type,true) == 0)
                                    {
                                        // Types without a public parameterless constructor give
                                        // null here and are skipped without any message.
                                        System.Reflection.ConstructorInfo cons = assem.GetType(t.ToString()).GetConstructor(System.Type.EmptyTypes);
                                        if (cons != null)
                                        {
                                            ATBase form = (ATBase)cons.Invoke(null);
                                            if (form != null)
                                            {
                                                form.InitForm(this);
                                                p.Form = form;
                                                _pages.Add(p);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // A failure on one page shows a message and the loop moves on to the next
                    // sibling, so the other pages still load.
                    MessageBox.Show(null, "Could not load the page " + strPage + ". Perhaps the DLL is missing, or a piece the DLL needs is missing.", "Page load error");
                }
            }
        }

        /// <summary>
        /// Each attribute is one hotspot: the attribute name is the hotspot name and the value is
        /// an invariant-culture rectangle. For example, home="10,20,100,40" gives Rectangle(10, 20,
        /// 100, 40). A known hotspot is moved; an unknown one is added.
        /// </summary>
        public void ParseHotSpots(System.Xml.XmlNode node, HotSpots hotspots)
        {
            foreach (System.Xml.XmlAttribute a in node.Attributes)
            {
                Rectangle rc;
                System.Drawing.RectangleConverter conv = new System.Drawing.RectangleConverter();
                // A value the converter cannot parse throws out of this method, because there is
                // no catch here.
                rc = (Rectangle)conv.ConvertFromInvariantString(a.InnerText);

                HotSpot hs = hotspots[a.Name];
                if (hs == null)
                {
                    hs = new HotSpot(a.Name, rc);
                    hotspots.Add(hs);
                }
                else
                {
                    hs.RC = rc;
                }
            }
        }

        /// <summary>
        /// Each attribute maps a hotspot name to the file path of its pressed-state image.
        /// </summary>
        public void ParseButtonDown(System.Xml.XmlNode node, HotSpots hotspots)
        {
            foreach (System.Xml.XmlAttribute a in node.Attributes)
            {
                HotSpot hs = hotspots[a.Name];
                if (hs == null)
                {
                    // Creates the hotspot with an empty rectangle when the image is read first, so
                    // a later ParseHotSpots can still set its position.
                    hs = new HotSpot(a.Name, new Rectangle());
                    hs.ButtonDownImage = Image.FromFile(a.InnerText);
                    hotspots.Add(hs);
                }
                else
                {
                    hs.ButtonDownImage = Image.FromFile(a.InnerText);
                }
            }
        }

        /// <summary>
        /// Reads optional rect, font and color attributes, filling each out parameter with a
        /// default when its attribute is missing.
        /// </summary>
        public void ParseTextRect(System.Xml.XmlNode node, out Rectangle rc, out Font font, out Color color)
        {
            System.Xml.XmlAttribute a = node.Attributes["rect"];
            if (a != null)
            {
                System.Drawing.RectangleConverter conv = new System.Drawing.RectangleConverter();
                rc = (Rectangle)conv.ConvertFromInvariantString(a.InnerText);
            }
            else
            {
                // A missing rect gives an empty rectangle at the origin.
                rc = new Rectangle(0, 0, 0, 0);
            }

            a = node.Attributes["font"];
            if (a != null)
            {
                FontConverter conv = new FontConverter();
                // Font strings use FontConverter's invariant form, for example "Tahoma, 12pt,
                // style=Bold".
                font = (Font)conv.ConvertFromInvariantString(a.InnerText);
            }
            else
            {
                font = new Font("Arial", 12);
            }

            a = node.Attributes["color"];
            if (a != null)
            {
                ColorConverter conv = new ColorConverter();
                color = (Color)conv.ConvertFromInvariantString(a.InnerText);
            }
            else
            {
                // A missing color falls back to the shared foreground color, white unless it has
                // been changed.
                color = ControllingForm.colorForeground;
            }
        }

        /// <summary>
        /// Returns false only when loading or parsing throws. A root element with any name other
        /// than AutoTouchSkin returns true without reading anything.
        /// </summary>
        private bool LoadSkin(string strSkinFile)
        {
            bool b;

            b = true;

            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // With no resolver, the load does not fetch external DTDs or entities.
                doc.XmlResolver = null;
                doc.Load(strSkinFile);

                if (String.Compare(doc.DocumentElement.Name, "AutoTouchSkin", true) == 0)
                {
                    System.Xml.XmlNode n;
                    // Children are handled in document order. A page-specific section is matched
                    // against _pages, so on the first load it only takes effect if it comes after
                    // the <pages> element that loads that page.
                    for (n = doc.DocumentElement.FirstChild; n != null; n = n.NextSibling)
                    {
                        if (String.Compare(n.Name, "Main", true) == 0)
                        {
                            SplashScreen.SetStatusString("Reading main screen properties");
                            this.formMainScreen.ParseSkin(n);
                        }
                        else if (String.Compare(n.Name, "pages", true) == 0)
                        {
                            SplashScreen.SetStatusString("Reading plug-ins");
                            ParsePagesData(n);
                        }
                        else if (String.Compare(n.Name, "name",true) == 0)
                        {
                            // Stored in the static field, so every form sees the current skin
                            // name.
                            strSkinName = n.InnerText;
                        }
                        else
                        {
                            // Any element whose name matches no loaded page is ignored.
                            for (int i = 0; i < _pages.length; i++)
                            {
                                if (String.Compare(n.Name, _pages[i].Name, true) == 0)
                                {
                                    SplashScreen.SetStatusString("Reading info for " + n.Name);
                                    _pages[i].Form.ParseSkin(n);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                System.Text.StringBuilder response = new System.Text.StringBuilder();

                response.AppendFormat("{0}\r\n{1}\r\n\r\nStack Trace\r\n===========\r\n\r\n{2}", 
                    "Failed to load skin file.",
                    e.ToString(),
                    e.StackTrace.ToString());

                ErrorReport dlg = new ErrorReport();
                dlg.MessageText = response.ToString();
                dlg.ShowDialog();

                // The dialog is modal, so the false result reaches the caller only after the user
                // closes it.
                b = false;
            }
            return b;
        }


        /// <summary>
        /// Swaps the form stored for the named page, ignoring case. The old form is neither closed
        /// nor hidden, _showingform is left as it was, and an unknown name changes nothing.
        /// </summary>
        public void ReplaceForm(string strName, ATBase form)
        {
            for (int i = 0; i < _pages.length; i++)
            {
                if (String.Compare(_pages[i].Name, strName, true) == 0)
                {
                    _pages[i].Form = form;
                    return;
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the per-user roaming application data folder with \AutoTouch appended, creating
        /// the folder on first use.
        /// </summary>
        public string GetAppDataPath()
        {
            string folder = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\AutoTouch";

            if (System.IO.Directory.Exists(folder) == false)
            {
                System.IO.Directory.CreateDirectory(folder);
            }

            return folder;
        }
    }
}
