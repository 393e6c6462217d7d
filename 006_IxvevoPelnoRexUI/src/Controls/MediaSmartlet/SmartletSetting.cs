using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;
using Ixvevo.PelnoRex.SmartletShared;
using Ixvevo.PelnoRex.UI.Model.Messages;

namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet {

    /// <summary>
    /// Per-tile settings stored as XML.
    /// </summary>
    [Serializable]
	public class SmartletSetting : ISmartletSetting
	{
	    public Nullable<Point> ScreenLocation { get; set; }
	    public Point Location { get; set; }
	    public bool IsPinned { get; set; }


	    public string AppId { get; set; }
        public string XamlFile { get; set; }
        public string LibFile { get; set; }
        public List<string> DeleteFiles { get; set; }
        public string DeleteFolder { get; set; }
        /// <summary>
        /// FilePath and Domain exist only at run time. Domain is null when the add-on runs in the
        /// host's own domain.
        /// </summary>
        [XmlIgnore]
        public string FilePath { get; set; }
        [XmlIgnore]
		public AppDomain Domain {get; set;} // used to unload when smartlet is closed
        public string ResFile  { get; set; }
        public string Category { get; set; }
        public TsActions Actions { get; set; }
        public DateTime? CreationTime { get; set; }
	}
}
