// Can't use GUI-support define because it's provided as a Compile-Item - and
// not a Reference-Item.
#if !GUISUPPORT

namespace IntegratedVision
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using System.IO;
  using System.Xml;
  using System.Xml.XPath;
  using System.Reflection;
  using System.Drawing;
  using System.Globalization;
  using System.Windows.Forms;
  using ABB.Robotics.RobotStudio.Environment;

  /// <summary>
  /// The class CommandLoader is used to load a resource assembly
  /// with corresponding XML documents that describes command bars.
  /// </summary>
  internal static partial class CommandLoader
  {
    #region Fields

    /// <summary>
    /// List that holds the names of internal commands.
    /// </summary>
    /// <remarks>
    /// Internal commands are hidden from the user  by default. They will be
    /// visible if the attribute 'InternalUse' is set to true.
    /// </remarks>
    internal static List<string> InternalCommands { get; } = new List<string>();

    /// <summary>
    /// A boolean value that specifies whether the internal commands should
    /// be visible or not.
    /// </summary>
    /// <remarks>
    /// The <see cref="InternalCommands"/> is used to hide commands that are
    /// for internal use only, they should be visible when debugging.
    /// </remarks>
    internal static bool InternalUse
    {
      get; set;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Load command bars from a resource assembly. The assembly must contain XML documents
    /// that initializes the command bars.
    /// </summary>
    /// <param name="name">The name of the XML document.</param>
    /// <param name="imagePath">Specifies what folder of the resource assembly holds the images.</param>
    /// <remarks>
    /// The currently executing assembly will be used as resource assembly.
    /// </remarks>
    public static void LoadCommandBarControls(string name, string imagePath)
    {
      LoadCommandBarControls(System.Reflection.Assembly.GetExecutingAssembly(), name, imagePath);
    }

    /// <summary>
    /// Load command bars from a resource assembly. The assembly must contain XML documents
    /// that initializes the command bars.
    /// </summary>
    /// <param name="resourceAssembly">The assembly that holds the resources.</param>
    /// <param name="name">The name of the XML document.</param>
    /// <param name="imagePath">Specifies what folder of the resource assembly holds the images.</param>
    public static void LoadCommandBarControls(Assembly resourceAssembly, string name, string imagePath)
    {
      if (resourceAssembly == null)
        throw new ArgumentNullException("resourceAssembly");

      var images = new Dictionary<string,Image>();
      foreach (string n in resourceAssembly.GetManifestResourceNames().Where(res => { return res.StartsWith(imagePath); }))
      {
        var ext = Path.GetExtension(n);
        if (string.Compare(ext, ".png", true) == 0 || string.Compare(ext,".bmp",true) == 0)
        {
          string baseName = Path.GetFileNameWithoutExtension(n);
          string large = string.Empty;
          if (baseName.EndsWith(".Large"))
          {
            large = ".Large";
            baseName = Path.GetFileNameWithoutExtension(baseName);
          }
          string dottedName = baseName.Substring(baseName.LastIndexOf('.') + 1);
          Bitmap b = new Bitmap(resourceAssembly.GetManifestResourceStream(n));
          if (n.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase))
            b.MakeTransparent();
          images.Add(dottedName + large, b);
        }
      }

      Stream s = LoadLocalizedXML(name);
      if (s == null)
        throw new ArgumentException("name");

      Dictionary<CommandBarControlCollection, System.Xml.XPath.XPathNodeIterator> popups = new Dictionary<CommandBarControlCollection, System.Xml.XPath.XPathNodeIterator>();

      XPathDocument doc = new XPathDocument(s);
      s.Dispose();
      XPathNavigator nav = doc.CreateNavigator();
      var ns = new XmlNamespaceManager(nav.NameTable);
      ns.AddNamespace("ns", "urn:abb-robotics-robotstudio-commandbarcontrols");
      XPathNodeIterator iter = nav.Select("/ns:CommandBarControls/*", ns);
      while (iter.MoveNext())
      {
        if (iter.Current.Name == "CommandBarContextPopup")
        {
          CommandBarContextPopup popup = UIEnvironment.GetContextMenu(iter.Current.GetAttribute("type", ""));
          var defBtn = iter.Current.GetAttribute("defaultButton", "");
          if (!string.IsNullOrEmpty(defBtn))
          {
            popup.DefaultButton = (CommandBarButton)UIEnvironment.CommandBarControls[defBtn];
          }
          XPathNodeIterator ctrlIter = iter.Current.Select("ns:Controls/*", ns);
          popups.Add(popup.Controls, ctrlIter);
          continue;
        }

        string id = iter.Current.GetAttribute("id", "");
        string view = iter.Current.GetAttribute("imageId", "");
        if (string.IsNullOrEmpty(view))
          view = id;

        if (iter.Current.GetAttribute("internal", "") == "true")
        {
          InternalCommands.Add(id);
          if (!InternalUse)
            continue;
        }
        if (UIEnvironment.CommandBarControls[id] == null)
        {
          CommandBarControl cc;
          string type = iter.Current.Name;
          switch (type)
          {
            case "CommandBarButton":
              CommandBarButton btn = new CommandBarButton(id);
              string keys = iter.Current.GetAttribute("keys", "");
              if (!String.IsNullOrEmpty(keys))
              {
                string[] tmp = keys.Split( ';' ) ;
                Keys[] kbKeys = new Keys[tmp.Length];
                for ( int i = 0; i < tmp.Length; i++ )
                {
                  kbKeys[i] = (Keys) Enum.Parse(typeof(Keys), tmp[i]) ;
                }
                btn.KeyboardShortcuts = kbKeys ;
              }
              string chk = iter.Current.GetAttribute("displayAsCheckBox", "");
              btn.DisplayAsCheckBox = (chk == "true");
              cc = btn;
              break;
            case "CommandBarPopup":
              CommandBarPopup popup = new CommandBarPopup(id);
              string clk = iter.Current.GetAttribute("clickButton", "");
              popup.ClickButton = UIEnvironment.CommandBarControls[clk] as CommandBarButton;
              if (!images.ContainsKey(view) && !String.IsNullOrEmpty(clk))
              {
                view = clk;
              }
              cc = popup;
              XPathNodeIterator popupIter = iter.Current.Select("ns:Controls/*", ns);
              popups.Add(popup.Controls, popupIter);
              break;
            case "CommandBarButtonGroup":
              cc = new CommandBarButtonGroup(id);
              break;
            case "CommandBarGalleryPopup":
              CommandBarGalleryPopup gallery = new CommandBarGalleryPopup(id);
              string clickBtn = iter.Current.GetAttribute("clickButton", "");
              gallery.ClickButton = UIEnvironment.CommandBarControls[clickBtn] as CommandBarButton;
              cc = gallery;
              XPathNodeIterator popupIter2 = iter.Current.Select("ns:Controls/*", ns);
              popups.Add(gallery.Controls, popupIter2);
              XPathNodeIterator galleryIter = iter.Current.Select("ns:GalleryControls/*", ns);
              popups.Add(gallery.GalleryControls, galleryIter);
              string nCols = iter.Current.GetAttribute("numColumns", "");
              gallery.NumberOfColumns = string.IsNullOrEmpty(nCols) ? 1 : System.Convert.ToInt32(nCols);
              string pos = iter.Current.GetAttribute("textPos", "").ToLower();
              switch (pos)
              {
                case "notext":
                  gallery.GalleryTextPosition = GalleryTextPosition.NoText;
                  break;
                case "below":
                  gallery.GalleryTextPosition = GalleryTextPosition.Below;
                  break;
                case "right":
                  gallery.GalleryTextPosition = GalleryTextPosition.Right;
                  break;
              }
              Size gbsz = gallery.GalleryItemSize;
              string gbw = iter.Current.GetAttribute("itemWidth", "");
              if (!string.IsNullOrEmpty(gbw))
              {
                gbsz.Width = System.Convert.ToInt32(gbw);
                gallery.GalleryItemSize = gbsz;
              }
              string gbh = iter.Current.GetAttribute("itemHeight", "");
              if (!string.IsNullOrEmpty(gbh))
              {
                gbsz.Height = System.Convert.ToInt32(gbh);
                gallery.GalleryItemSize = gbsz;
              }
              if (!images.ContainsKey(view) && !images.ContainsKey(view+".Large") && !string.IsNullOrEmpty(clickBtn))
              {
                view = clickBtn;
              }
              break;
            case "CommandBarComboBox":
              var cmb = new CommandBarComboBox(id);
              string cmbw = iter.Current.GetAttribute("width", "");
              if (!string.IsNullOrEmpty(cmbw))
              {
                cmb.Width = int.Parse(cmbw);
              }
              cc = cmb;
              break;
            case "CommandBarCustomControl":
              cc = new CommandBarCustomControl(id);
              break;
            default:
              throw new Exception();
          }
          cc.Caption = iter.Current.GetAttribute("caption", "").Replace('@', '&');
          Image image;
          images.TryGetValue( view, out image );
          cc.Image = image;
          images.TryGetValue( view + ".Large", out image );
          cc.LargeImage = image;
          UIEnvironment.CommandBarControls.Add(cc);
        }
      }
      //after popups in the xml are added, add their controls.
      foreach (KeyValuePair<CommandBarControlCollection, System.Xml.XPath.XPathNodeIterator> pair in popups)
      {
        XPathNodeIterator childIter = pair.Value;
        while (childIter.MoveNext())
        {
          string type = childIter.Current.Name;
          switch (type)
          {
            case "Control":
              string controlId = childIter.Current.GetAttribute("id","");
              if(!InternalCommands.Contains(controlId) || InternalUse)
              {
                CommandBarControl cc = UIEnvironment.CommandBarControls[controlId];
                pair.Key.Add( cc );
              }
              break;
            case "Separator":
              pair.Key.Add(new CommandBarSeparator());
              break;
            case "Header":
              string cap = childIter.Current.GetAttribute("caption", "");
              pair.Key.Add(new CommandBarHeader(cap));
              break;
            default:
              throw new Exception();
          }
        }
      }
    }

    /// <summary>
    /// Add HelpTexts to existing commands
    /// </summary>
    /// <param name="fileName"></param>
    public static void LoadHelpTexts(string fileName)
    {
      using (Stream s = LoadLocalizedXML(fileName))
      {
        LoadHelpTexts(new XPathDocument(s));
      }
    }

#pragma warning disable 612
    internal static void LoadHelpTexts(XPathDocument doc)
#pragma warning restore 612
    {
      XPathNavigator nav = doc.CreateNavigator();
      var ns = new XmlNamespaceManager(nav.NameTable);
      ns.AddNamespace("ns", "urn:abb-robotics-robotstudio-controlhelptexts");
      XPathNodeIterator iter = nav.Select("/ns:Controls/ns:Control", ns);
      while (iter.MoveNext())
      {
        string id = iter.Current.GetAttribute("id", "");
        string helpText = iter.Current.Value.Trim();
        if (!string.IsNullOrEmpty(helpText))
        {
          CommandBarControl cc = UIEnvironment.CommandBarControls[id];
          if (cc != null)
          {
            cc.HelpText = helpText;
          }
        }
      }
    }

    ///<summary>
    ///Read ribbontabs from an xml file
    ///</summary>
    ///<param name="fileName">XML file that contains the definition of the ribbon tabs</param>
    ///<param name="tabs">List of ribbon tabs</param>
    ///<param name="contextTabs">List of context tab groups </param>
    public static void LoadRibbonTabs(string fileName, out ReadOnlyCollection<RibbonTab> tabs, out ReadOnlyCollection<RibbonContextTabGroup> contextTabs)
    {
      using (Stream s = LoadLocalizedXML(fileName))
      {
        LoadRibbonTabs(new XPathDocument(s), out tabs, out contextTabs);
      }
    }


#pragma warning disable 612
    internal static void LoadRibbonTabs(XPathDocument doc, out ReadOnlyCollection<RibbonTab> tabs , out  ReadOnlyCollection<RibbonContextTabGroup> contextTabs)
#pragma warning restore 612
    {
      List<RibbonTab> theTabs = new List<RibbonTab>();
      List<RibbonContextTabGroup> theCtxTabGroups = new List<RibbonContextTabGroup>();
      XPathNavigator nav =  doc.CreateNavigator();
      var ns = new XmlNamespaceManager(nav.NameTable);
      ns.AddNamespace("ns", "urn:abb-robotics-robotstudio-ribbon");

      System.Collections.Generic.Dictionary<string, RibbonGroup> shGroups = new System.Collections.Generic.Dictionary<string, RibbonGroup>();

      //first read shared groups
      XPathNodeIterator iter = nav.Select("/ns:Ribbon/ns:SharedGroups/ns:Group", ns);
      while (iter.MoveNext())
      {
        LoadGroup(null, shGroups, iter);

      }
      //read tabs
      iter = nav.Select("/ns:Ribbon/ns:Tabs/ns:Tab", ns);
      while (iter.MoveNext())
      {
        RibbonTab t = LoadTab(iter.Current, ns, shGroups);
        theTabs.Add(t);
      }
      //re-init and read context groups
      iter = nav.Select("/ns:Ribbon/ns:ContextGroups/ns:ContextGroup", ns);
      while (iter.MoveNext())
      {
        RibbonContextTabGroup ctxTabGrp = new RibbonContextTabGroup();
        ctxTabGrp.Caption = iter.Current.GetAttribute("caption", "");
        string[] types = iter.Current.GetAttribute("type", "").Split(';');
        object[] ctxTypes = new object[types.Length];
        for(int i=0;i<types.Length;i++)
        {
          ctxTypes[i] = types[i];
        }
        ctxTabGrp.SelectionTypes = ctxTypes;
        string clrText = iter.Current.GetAttribute("color", "");
        if (!string.IsNullOrEmpty(clrText))
        {
          ctxTabGrp.Color = Color.FromName(clrText);
          //Check if it is in form of R;B;G
          if (ctxTabGrp.Color.A == 0) //there is no such enum so color is transparent
          {
            var tmp = clrText.Split(';');
            if(tmp.Length==3)  //so it should be red;green;blue
            {
              var r = int.Parse(tmp[0].Trim());
              var g = int.Parse(tmp[1].Trim());
              var b = int.Parse(tmp[2].Trim());
              ctxTabGrp.Color = Color.FromArgb(r, g, b);
            }
          }
        }
        XPathNodeIterator iter2 = iter.Current.Select("ns:Tab", ns);
        while (iter2.MoveNext())
        {
          RibbonTab t = LoadTab(iter2.Current, ns, shGroups);
          ctxTabGrp.RibbonTabs.Add(t);
        }

        theCtxTabGroups.Add(ctxTabGrp);
      }

      tabs = new ReadOnlyCollection<RibbonTab>(theTabs);
      contextTabs = new ReadOnlyCollection<RibbonContextTabGroup>(theCtxTabGroups);
    }
    private static RibbonTab LoadTab(XPathNavigator nav, XmlNamespaceManager ns, System.Collections.Generic.Dictionary<string, RibbonGroup> shGroups)
    {
      string id = nav.GetAttribute("id", "");
      string cap = nav.GetAttribute("caption", "").Replace('@', '&');
      RibbonTab t = new RibbonTab(id, cap);
      XPathNodeIterator iter2;
      System.Collections.Generic.Dictionary<string, RibbonGroup> locGroups = new System.Collections.Generic.Dictionary<string, RibbonGroup>();
      string cVis = nav.GetAttribute("visible", "");
      if (string.Compare(cVis, "false", true) == 0)
      {
        t.Visible = false;
      }
      iter2 = nav.Select("ns:Group", ns);
      while (iter2.MoveNext())
      {
        string refAttr = iter2.Current.GetAttribute("ref", "");
        if (!string.IsNullOrEmpty(refAttr))
        {
          //shared group, get its definition.
          if (shGroups.ContainsKey(refAttr))
          {
            t.Groups.Add(shGroups[refAttr]);
            locGroups.Add(refAttr, shGroups[refAttr]);
          }
        }
        else
        {
          //local group, load it.
          var newGroup = LoadGroup(t, locGroups, iter2);
          t.Groups.Add(newGroup);
        }
      }
      XPathNavigator group = nav.SelectSingleNode("ns:CompactingOrder", ns);
      if (group != null)  //there is a compacting order group defined.
      {
        string[] grpRefs = group.Value.Trim().Split(';');
        for (int i = 0; i < grpRefs.Length; i++)
        {
          t.GroupCompactingOrder.Add(locGroups[grpRefs[i]]);
        }
      }
      return t;
    }

    /// <summary>
    /// Retrieves a resource stream from the current assembly. The assembly resource is
    /// selected according to the current UI culture. Please note that GetManifestResource
    /// returns null if a non-existing resource is requested.
    /// </summary>
    /// <param name="fileName">Name of the VRC file requested.</param>
    /// <returns>Stream containing resource data, or null if no matching resource is
    /// found.</returns>
    internal static Stream LoadLocalizedXML(string fileName)
    {

      Assembly cur = Assembly.GetExecutingAssembly();
      Assembly sat = FindSatelliteAssembly(cur);
      return (sat == null ? cur : sat).GetManifestResourceStream(nameof(IntegratedVision) + "." + fileName);
    }

    /// <summary>
    /// Locates a satellite assembly matching the current UI culture. The
    /// search works deep into the parent culture chain, so if a culture
    /// is requested which is not offered directly (such as "de", which
    /// exists only if Swiss German ("de-CH") is offered) the satellite
    /// resource is found through its parent culture chain.
    /// </summary>
    /// <param name="ass">The source assembly.</param>
    /// <returns>Satellite assembly reference, or null if not found.</returns>
    private static Assembly FindSatelliteAssembly(Assembly ass)
    {
      // Invariant culture is never used for defining a resource
      // environment, so we always start out with the current UI culture.
      CultureInfo current = CultureInfo.CurrentUICulture;

      // InvariantCulture has no name, and thus the loop ceases if we
      // encounter this culture.
      while (current != CultureInfo.InvariantCulture)
      {
        if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, current.Name, Path.GetFileNameWithoutExtension(ass.Location) + ".resources.dll")))
        {
          try
          {
            return ass.GetSatelliteAssembly(current);
            // SatelliteAssembly locaters throw exceptions instead of returning
            // null if the culture is not found, so we need to catch suitable
            // exceptions here and let the loop continue since the parent culture
            // might reside in a different assembly.
          }
          catch { }
        }
        current = current.Parent;
      }
      return null;
    }

    #endregion
  }
}
#endif
