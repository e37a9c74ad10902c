#if !GUISUPPORT

namespace IntegratedVision
{
  using System;
  using System.Collections.Generic;
  using System.Xml.XPath;
  using ABB.Robotics.RobotStudio.Environment;

  internal static partial class CommandLoader
  {
    #region Methods

    /// <summary>
    /// Reads one Group element of the ribbon XML into a ribbon group.
    /// </summary>
    /// <param name="tab">The tab that the group belongs to, or null for a shared group.</param>
    /// <param name="groups">The groups read so far; the new group is recorded here under its id.</param>
    /// <param name="iter">Iterator positioned on the Group element.</param>
    /// <returns>The new ribbon group.</returns>
    /// <remarks>
    /// The children of a Group are Control elements (the id of a command bar control that
    /// <see cref="LoadCommandBarControls(string, string)"/> has created) and Separator elements.
    /// Internal commands are left out unless <see cref="InternalUse"/> is set.
    /// </remarks>
    static RibbonGroup LoadGroup(RibbonTab tab, Dictionary<string, RibbonGroup> groups, XPathNodeIterator iter)
    {
      string id = iter.Current.GetAttribute("id", "");
      string cap = iter.Current.GetAttribute("caption", "").Replace('@', '&');
      RibbonGroup group = new RibbonGroup(id, cap);
      XPathNodeIterator childIter = iter.Current.SelectChildren(XPathNodeType.Element);
      while (childIter.MoveNext())
      {
        switch (childIter.Current.LocalName)
        {
          case "Control":
            string controlId = childIter.Current.GetAttribute("id", "");
            if (!InternalCommands.Contains(controlId) || InternalUse)
            {
              group.Controls.Add(UIEnvironment.CommandBarControls[controlId]);
            }
            break;
          case "Separator":
            group.Controls.Add(new CommandBarSeparator());
            break;
          default:
            throw new Exception();
        }
      }
      groups[id] = group;
      return group;
    }

    #endregion
  }
}
#endif
