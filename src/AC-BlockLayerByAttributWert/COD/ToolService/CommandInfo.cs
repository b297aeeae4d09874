using System.Linq;
using Autodesk.AutoCAD.Runtime;

namespace AcBlockLayerByAttributWert.ToolMain
{
    /// <summary>
    /// Describes one command. Command is the text that runs, Name and Description fall back to it
    /// when not given, and ImageData holds BMP bytes for the ribbon button.
    /// </summary>
    class CommandInfo
    {
        private string _Name;
        private string _Command;
        private string _Description;
        private bool _CreateRibbonButton;
        private byte[] _ImageData;

        /// <summary>
        ///     Gets or sets the name of the command.
        /// </summary>
        /// <value>
        ///     The name of the command.
        /// </value>
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }
        /// <summary>
        ///     Gets or sets the complete command which will be executed from AutoCAD.
        /// </summary>
        /// <value>
        ///     The command.
        /// </value>
        public string Command
        {
            get
            {
                return _Command;
            }
            set
            {
                _Command = value;
            }
        }
        /// <summary>
        ///     Gets or sets the description.
        /// </summary>
        /// <value>
        ///     The description.
        /// </value>
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }
        /// <summary>
        ///     Gets the load message.
        /// </summary>
        /// <value>
        ///     The load message.
        /// </value>
        public string LoadMessage
        {
            get
            {
                // Builds the line shown when the command loads. For example, Description "Set
                // layer" and Command "SETLAY" give -> Set layer: "SETLAY". A null field adds
                // nothing, because string concatenation treats null as empty.
                return "-> " + _Description + ": \"" + _Command + "\"";
            }
        }
        /// <summary>
        ///     Gets or sets a value indicating whether to create button in ribbon.
        /// </summary>
        /// <value>
        ///     <c>true</c> if create ribbon button; otherwise, <c>false</c>.
        /// </value>
        public bool CreateRibbonButton
        {
            get
            {
                return _CreateRibbonButton;
            }
            set
            {
                _CreateRibbonButton = value;
            }
        }

        /// <summary>
        ///     Gets or sets the image data (bitmap as binary data) for the ribbon button.
        /// </summary>
        /// <value>
        ///     The image data.
        /// </value>
        public byte[] ImageData
        {
            get
            {
                return _ImageData;
            }
            set
            {
                _ImageData = value;
            }
        }

        #region constructor
        
        /// <summary>
        ///     Initializes a new instance of the <see cref="CommandInfo" /> class.
        /// </summary>
        /// <param name="_cmd">The command.</param>
        /// <param name="_CreateButton">if set to <c>true</c> [create button].</param>
        public CommandInfo(string _cmd, bool _CreateButton)
        {
            // Unlike the overloads that take a description, this one leaves ImageData null instead
            // of loading the default icon, so readers of ImageData must handle a missing image.
            _Command = _cmd;
            _Description = _cmd;
            _Name = _cmd;
            _CreateRibbonButton = _CreateButton;
        }
        /// <summary>
        ///     Initializes a new instance of the <see cref="CommandInfo" /> class.
        /// </summary>
        /// <param name="_cmd">The command.</param>
        /// <param name="_CreateButton">if set to <c>true</c> [create button].</param>
        /// <param name="_img">The image.</param>
        public CommandInfo(string _cmd, bool _CreateButton, System.Drawing.Bitmap _img)
        {
            _Command = _cmd;
            _Description = _cmd;
            _Name = _cmd;
            _CreateRibbonButton = _CreateButton;
            // The bitmap is re-encoded as BMP whatever its source format, so ImageData always
            // holds BMP bytes. A null _img throws before any image data is stored. The caller
            // keeps ownership of _img, and it is not disposed here.
            System.IO.MemoryStream _mem = new System.IO.MemoryStream();
            _img.Save(_mem, System.Drawing.Imaging.ImageFormat.Bmp);
            _ImageData = _mem.ToArray();
        }
        /// <summary>
        ///     Initializes a new instance of the <see cref="CommandInfo" /> class.
        /// </summary>
        /// <param name="_cmd">The command.</param>
        /// <param name="_beschreibung">The description.</param>
        /// <param name="_CreateButton">if set to <c>true</c> [create button].</param>
        public CommandInfo(string _cmd, string _beschreibung, bool _CreateButton)
        {
            this._Name = _cmd;
            this._Command = _cmd;
            this._Description = _beschreibung;
            this._CreateRibbonButton = _CreateButton;
            // Without a bitmap, the cmdIcon resource supplies the button image, so ImageData is
            // set in this overload.
            this.SetEmptyImage();
        }
        /// <summary>
        ///     Initializes a new instance of the <see cref="CommandInfo" /> class.
        /// </summary>
        /// <param name="_cmd">The command.</param>
        /// <param name="_beschreibung">The description.</param>
        /// <param name="_CreateButton">if set to <c>true</c> [create button].</param>
        /// <param name="_img">The image.</param>
        public CommandInfo(string _cmd, string _beschreibung, bool _CreateButton, System.Drawing.Bitmap _img)
        {
            this._Name = _cmd;
            this._Command = _cmd;
            this._Description = _beschreibung;
            this._CreateRibbonButton = _CreateButton;
            System.IO.MemoryStream _mem = new System.IO.MemoryStream();
            _img.Save(_mem, System.Drawing.Imaging.ImageFormat.Bmp);
            this._ImageData = _mem.ToArray();
        }
        /// <summary>
        ///     Initializes a new instance of the <see cref="CommandInfo" /> class.
        /// </summary>
        /// <param name="_cmd">The command.</param>
        /// <param name="_beschreibung">The description.</param>
        /// <param name="_name">The name.</param>
        /// <param name="_CreateButton">if set to <c>true</c> [create button].</param>
        public CommandInfo(string _cmd, string _beschreibung, string _name, bool _CreateButton)
        {
            // Name is passed separately here and may differ from the command text.
            this._Name = _name;
            this._Command = _cmd;
            this._Description = _beschreibung;
            this._CreateRibbonButton = _CreateButton;
            this.SetEmptyImage();
        }
        /// <summary>
        ///     Initializes a new instance of the <see cref="CommandInfo" /> class.
        /// </summary>
        /// <param name="_cmd">The command.</param>
        /// <param name="_beschreibung">The description.</param>
        /// <param name="_name">The name.</param>
        /// <param name="_CreateButton">if set to <c>true</c> [create button].</param>
        /// <param name="_img">The image.</param>
        public CommandInfo(string _cmd, string _beschreibung, string _name, bool _CreateButton, System.Drawing.Bitmap _img)
        {
            this._Name = _name;
            this._Command = _cmd;
            this._Description = _beschreibung;
            this._CreateRibbonButton = _CreateButton;
            System.IO.MemoryStream _mem = new System.IO.MemoryStream();
            _img.Save(_mem, System.Drawing.Imaging.ImageFormat.Bmp);
            this._ImageData = _mem.ToArray();
        }
        #endregion
        /// <summary>
        ///     Sets the empty image.
        /// </summary>
        private void SetEmptyImage()
        {
            // The bitmap is needed only until it is encoded. Only the BMP bytes are kept, so
            // nothing else holds this instance.
            System.Drawing.Bitmap _bmp = global::AcBlockLayerByAttributWert.Properties.Resources.cmdIcon;
            System.IO.MemoryStream _mem = new System.IO.MemoryStream();
            _bmp.Save(_mem, System.Drawing.Imaging.ImageFormat.Bmp);
            // Dispose must stay after Save, because saving a disposed bitmap fails and ImageData
            // would never be set.
            _bmp.Dispose();
            this._ImageData = _mem.ToArray();
        }
    }
}
