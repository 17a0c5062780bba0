/*
 * Settings screen for skins, voice, map rotation, cursor hiding and two volumes, stored as a
 * SOAP-serialized SettingsData in Settings.xml under the application data path. InitForm loads the
 * file, and any failure there replaces it with defaults. Each activation rescans the skin folders,
 * fills both skin lists and copies the stored values into the controls. Done copies the controls
 * back, refreshes the skin, saves and returns to "main". Cancel reloads the file and replays the
 * stored volumes to listeners, because the sliders report each move as it happens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Soap;

namespace AutoTouchDLL
{
  public class SettingsForm : ATBase
  {
    private ComboBox comboBoxSkin;
    private Label label1;
    private Button button1;
    private CheckBox checkBoxVoice;
    private CheckBox checkBoxRotateMap;
    /// <summary>
    /// Maps a skin's display name to the full path of its skin.xml, rebuilt by GetSkinNames on
    /// every activation.
    /// </summary>
    private Dictionary<string, string> _hashSkins = new Dictionary<string, string>();
    private Button button2;
    private TrackBar volumeMusic;
    private TrackBar volumeNavigation;
    private Label label2;
    private Label label3;
    private Label label4;
    private ComboBox comboBoxNightSkin;
    private CheckBox checkBoxHideCursor;
    /// <summary>
    /// Null until InitForm calls LoadFile, so the properties and OnActivated throw if used before
    /// InitForm.
    /// </summary>
    private SettingsData _settingsData;
    /// <summary>
    /// Chooses which stored skin path SkinFile returns; starts on the day skin.
    /// </summary>
    private bool _fUseDaySkin = true;

    public SettingsForm()
    {
      InitializeComponent();
    }

    public override void InitForm(ControllingForm control)
    {
      base.InitForm(control);

      LoadFile(_controlForm.GetAppDataPath() + "\\Settings.xml");
    }
    private void SaveFile(string strFilename)
    {
      try
      {
        IFormatter formatter = new SoapFormatter();
        // FileMode.Create truncates an existing file, so the whole object is rewritten on each
        // save.
        Stream stream = new FileStream(strFilename, FileMode.Create, FileAccess.Write, FileShare.None);
        formatter.Serialize(stream, _settingsData);
        stream.Close();
      }
      catch (Exception ex)
      {
        // On failure the in-memory settings keep the edited values; only the file write is lost.
        ErrorReport dlg = new ErrorReport();
        dlg.MessageText = "Failed to save the settings.\r\n" + ex.Message;
        dlg.ShowDialog(this);
      }
    }
    private void LoadFile(string strFile)
    {
      try
      {
        IFormatter formatter = new SoapFormatter();
        using (Stream stream = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.None))
          _settingsData = (SettingsData)formatter.Deserialize(stream);
      }
      catch (Exception ex)
      {
        // A missing file, unreadable SOAP or a different stored type all land here. Booleans keep
        // their default false, and both skins get the same relative path.
        _settingsData = new SettingsData();
        _settingsData.strSkin = "BlackMetal\\Skin.xml";
        _settingsData.strNightSkin = "BlackMetal\\Skin.xml";
        _settingsData.volNavigation = 80;
        _settingsData.volMusic = 80;
      }
    }

    public bool UseDaySkin
    {
      get { return _fUseDaySkin; }
      set { _fUseDaySkin = value; }
    }
    public string SkinFile
    {
      // With UseDaySkin false, the night path is returned, e.g. strNightSkin after it was set by
      // Done.
      get { return UseDaySkin ? _settingsData.strSkin : _settingsData.strNightSkin; }
    }
    public bool RotateMap
    {
      get { return _settingsData.bMapRotation; }
    }
    public bool HideCursor
    {
      get { return _settingsData.bHideCursor; }
    }
    public bool UseVoiceNavigation
    {
      get
      {
        return _settingsData.bSpeaking;
      }
    }
    public byte NavigationVolume
    {
      get { return _settingsData.volNavigation; }
    }
    public byte MusicVolume
    {
      get { return _settingsData.volMusic; }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.comboBoxSkin = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.button1 = new System.Windows.Forms.Button();
      this.checkBoxVoice = new System.Windows.Forms.CheckBox();
      this.checkBoxRotateMap = new System.Windows.Forms.CheckBox();
      this.button2 = new System.Windows.Forms.Button();
      this.volumeMusic = new System.Windows.Forms.TrackBar();
      this.volumeNavigation = new System.Windows.Forms.TrackBar();
      this.label2 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.comboBoxNightSkin = new System.Windows.Forms.ComboBox();
      this.checkBoxHideCursor = new System.Windows.Forms.CheckBox();
      ((System.ComponentModel.ISupportInitialize)(this.volumeMusic)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.volumeNavigation)).BeginInit();
      this.SuspendLayout();
      // 
      // comboBoxSkin
      // 
      this.comboBoxSkin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxSkin.FormattingEnabled = true;
      this.comboBoxSkin.Location = new System.Drawing.Point(197, 16);
      this.comboBoxSkin.Name = "comboBoxSkin";
      this.comboBoxSkin.Size = new System.Drawing.Size(555, 32);
      this.comboBoxSkin.TabIndex = 0;
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(52, 22);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(108, 23);
      this.label1.TabIndex = 1;
      this.label1.Text = "Day Skin";
      // 
      // button1
      // 
      this.button1.Location = new System.Drawing.Point(616, 472);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(160, 72);
      this.button1.TabIndex = 2;
      this.button1.Text = "Done";
      this.button1.Click += new System.EventHandler(this.buttonDone_Click);
      // 
      // checkBoxVoice
      // 
      this.checkBoxVoice.Location = new System.Drawing.Point(56, 136);
      this.checkBoxVoice.Name = "checkBoxVoice";
      this.checkBoxVoice.Size = new System.Drawing.Size(304, 32);
      this.checkBoxVoice.TabIndex = 3;
      this.checkBoxVoice.Text = "Use voice in navigation";
      // 
      // checkBoxRotateMap
      // 
      this.checkBoxRotateMap.Location = new System.Drawing.Point(56, 176);
      this.checkBoxRotateMap.Name = "checkBoxRotateMap";
      this.checkBoxRotateMap.Size = new System.Drawing.Size(304, 32);
      this.checkBoxRotateMap.TabIndex = 4;
      this.checkBoxRotateMap.Text = "Rotate map in navigation";
      // 
      // button2
      // 
      this.button2.Location = new System.Drawing.Point(424, 472);
      this.button2.Name = "button2";
      this.button2.Size = new System.Drawing.Size(160, 72);
      this.button2.TabIndex = 5;
      this.button2.Text = "Cancel";
      this.button2.Click += new System.EventHandler(this.buttonCancel_Click);
      // 
      // volumeMusic
      // 
      this.volumeMusic.Location = new System.Drawing.Point(432, 160);
      this.volumeMusic.Maximum = 100;
      this.volumeMusic.Name = "volumeMusic";
      this.volumeMusic.Size = new System.Drawing.Size(328, 45);
      this.volumeMusic.TabIndex = 6;
      this.volumeMusic.TickFrequency = 5;
      this.volumeMusic.Value = 100;
      this.volumeMusic.Scroll += new System.EventHandler(this.OnMusicVolumeChange);
      // 
      // volumeNavigation
      // 
      this.volumeNavigation.Location = new System.Drawing.Point(432, 240);
      this.volumeNavigation.Maximum = 100;
      this.volumeNavigation.Name = "volumeNavigation";
      this.volumeNavigation.Size = new System.Drawing.Size(328, 45);
      this.volumeNavigation.TabIndex = 7;
      this.volumeNavigation.TickFrequency = 5;
      this.volumeNavigation.Value = 100;
      this.volumeNavigation.Scroll += new System.EventHandler(this.OnNavigationVolumeChange);
      // 
      // label2
      // 
      this.label2.Location = new System.Drawing.Point(432, 128);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(192, 23);
      this.label2.TabIndex = 8;
      this.label2.Text = "Music Volume";
      // 
      // label3
      // 
      this.label3.Location = new System.Drawing.Point(432, 208);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(256, 23);
      this.label3.TabIndex = 9;
      this.label3.Text = "Navigation Voice Volume";
      // 
      // label4
      // 
      this.label4.Location = new System.Drawing.Point(53, 73);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(108, 23);
      this.label4.TabIndex = 11;
      this.label4.Text = "Night Skin";
      // 
      // comboBoxNightSkin
      // 
      this.comboBoxNightSkin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxNightSkin.FormattingEnabled = true;
      this.comboBoxNightSkin.Location = new System.Drawing.Point(198, 67);
      this.comboBoxNightSkin.Name = "comboBoxNightSkin";
      this.comboBoxNightSkin.Size = new System.Drawing.Size(555, 32);
      this.comboBoxNightSkin.TabIndex = 10;
      // 
      // checkBoxHideCursor
      // 
      this.checkBoxHideCursor.Location = new System.Drawing.Point(56, 214);
      this.checkBoxHideCursor.Name = "checkBoxHideCursor";
      this.checkBoxHideCursor.Size = new System.Drawing.Size(304, 32);
      this.checkBoxHideCursor.TabIndex = 12;
      this.checkBoxHideCursor.Text = "Hide cursor on forms";
      // 
      // SettingsForm
      // 
      this.ClientSize = new System.Drawing.Size(792, 566);
      this.ControlBox = false;
      this.Controls.Add(this.checkBoxHideCursor);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.comboBoxNightSkin);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.volumeNavigation);
      this.Controls.Add(this.volumeMusic);
      this.Controls.Add(this.button2);
      this.Controls.Add(this.checkBoxRotateMap);
      this.Controls.Add(this.checkBoxVoice);
      this.Controls.Add(this.button1);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.comboBoxSkin);
      this.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.Name = "SettingsForm";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = "Done";
      this.VisibleChanged += new System.EventHandler(this.OnMakeVisible);
      ((System.ComponentModel.ISupportInitialize)(this.volumeMusic)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.volumeNavigation)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    /// <summary>
    /// Looks at each direct subfolder of the startup folder for skin.xml whose root element is
    /// AutoTouchSkin, ignoring case, and keys it by the text of its first Name child.
    /// </summary>
    protected void GetSkinNames()
    {
      _hashSkins.Clear();
      string strRootDirectory = Application.StartupPath;
      string[] aDir = Directory.GetDirectories(strRootDirectory);

      foreach (string strSearchFolder in aDir)
      {
        try
        {
          string strSkinFile = strSearchFolder + "\\skin.xml";
          XmlDocument xmlSkin = new XmlDocument();
          xmlSkin.Load(strSkinFile);

          if (String.Compare(xmlSkin.DocumentElement.Name, "AutoTouchSkin", true) == 0)
          {
            for (XmlNode xmlNode = xmlSkin.DocumentElement.FirstChild; xmlNode != null; xmlNode = xmlNode.NextSibling)
            {
              if (String.Compare(xmlNode.Name, "Name", true) == 0)
              {
                // A duplicate name makes Add throw; the empty catch below drops that folder, as it
                // does for missing or malformed files.
                _hashSkins.Add(xmlNode.InnerText, strSkinFile);
                break;
              }
            }
          }
        }
        catch (Exception ex)
        {
        }
      }
    }

    protected override void OnActivated(EventArgs e)
    {
      base.OnActivated(e);

      GetSkinNames();

      comboBoxSkin.Items.Clear();
      comboBoxNightSkin.Items.Clear();

      foreach (String val in _hashSkins.Keys)
      {
        comboBoxSkin.Items.Add(val);
        comboBoxNightSkin.Items.Add(val);
        // The night selection only matches when the stored path equals a discovered full path,
        // ignoring case; otherwise nothing is selected.
        if (String.Compare(_hashSkins[val], _settingsData.strNightSkin, true) == 0)
        {
          comboBoxNightSkin.SelectedItem = val;
        }
      }
      // The day list is selected by skin name from ControllingForm, not by the stored path.
      comboBoxSkin.SelectedItem = ControllingForm.strSkinName;
      checkBoxVoice.Checked = _settingsData.bSpeaking;
      checkBoxRotateMap.Checked = _settingsData.bMapRotation;
      // Setting Value from code does not raise Scroll, so listeners are not notified here.
      volumeMusic.Value = _settingsData.volMusic;
      volumeNavigation.Value = _settingsData.volNavigation;
      checkBoxHideCursor.Checked = _settingsData.bHideCursor;
    }

    private void buttonDone_Click(object sender, EventArgs e)
    {
      // With no selection, the previous skin path is kept.
      if (comboBoxSkin.SelectedItem != null)
        _settingsData.strSkin = _hashSkins[(string)comboBoxSkin.SelectedItem];
      if (comboBoxNightSkin.SelectedItem != null)
        _settingsData.strNightSkin = _hashSkins[(string)comboBoxNightSkin.SelectedItem];
      _settingsData.bSpeaking = checkBoxVoice.Checked;
      _settingsData.bMapRotation = checkBoxRotateMap.Checked;
      _settingsData.bHideCursor = checkBoxHideCursor.Checked;
      // Both sliders run from 0 to 100, so the cast keeps the value unchanged.
      _settingsData.volNavigation = (byte)volumeNavigation.Value;
      _settingsData.volMusic = (byte)volumeMusic.Value;

      // The skin is refreshed before the save, so a failed save still leaves the new settings in
      // use for this session.
      _controlForm.SkinRefresh();
      SaveFile(_controlForm.GetAppDataPath() + "\\Settings.xml");

      _controlForm.SwitchTo("main");
    }
    private void buttonCancel_Click(object sender, EventArgs e)
    {
      // Reloading discards all unsaved edits; if the file is unreadable, defaults come back
      // instead.
      LoadFile(_controlForm.GetAppDataPath() + "\\Settings.xml");
      // The sliders told the listeners of each move, so they are told the stored volumes back.
      volumeMusic.Value = _settingsData.volMusic;
      volumeNavigation.Value = _settingsData.volNavigation;
      OnMusicVolumeChange(this, e);
      OnNavigationVolumeChange(this, e);
      _controlForm.SwitchTo("main");
    }
    private void OnMakeVisible(object sender, EventArgs e)
    {
      // Colours are read from ControllingForm each time visibility changes, so a skin change shows
      // on the next showing.
      this.ForeColor = ControllingForm.colorForeground;
      this.BackColor = ControllingForm.colorBackground;
    }

    public delegate void MusicVolumeChangedEvent(object sender, int newVolume);
    private MusicVolumeChangedEvent _musicVolumeChanged;
    /// <summary>
    /// Explicit accessors over a private delegate; OnMusicVolumeChange calls it only when a handler
    /// is attached.
    /// </summary>
    public event MusicVolumeChangedEvent OnMusicChange
    {
      add { _musicVolumeChanged += value; }
      remove { _musicVolumeChanged -= value; }
    }
    /// <summary>
    /// Raised from the slider's Scroll event while the user moves it, passing its current position,
    /// 0 to 100.
    /// </summary>
    void OnMusicVolumeChange(object sender, EventArgs e)
    {
      if (_musicVolumeChanged != null)
      {
        _musicVolumeChanged(this, volumeMusic.Value);
      }
    }

    public delegate void NavigationChangedEvent(object sender, int newVolume);
    private NavigationChangedEvent _navigationVolumeChanged;
    public event NavigationChangedEvent OnNavigationChange
    {
      add { _navigationVolumeChanged += value; }
      remove { _navigationVolumeChanged -= value; }
    }
    /// <summary>
    /// Same pattern as the music volume, fed by the navigation slider.
    /// </summary>
    void OnNavigationVolumeChange(object sender, EventArgs e)
    {
      if (_navigationVolumeChanged != null)
      {
        _navigationVolumeChanged(this, volumeNavigation.Value);
      }
    }

  }
}
