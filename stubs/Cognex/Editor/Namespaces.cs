// Stand-in for the vision library: namespaces the add-in imports that hold nothing it uses, each with one small type.
namespace Cognex.InSight.Controls.Display.Origin
{
    /// <summary>Where the display puts the image's origin.</summary>
    public enum CvsDisplayOrigin
    {
    }
}

namespace Cognex.InSight.Extensibility
{
    /// <summary>An add-in to the editor.</summary>
    public interface ICvsEditorExtension
    {
    }
}

namespace Cognex.InSight.Explorer.InSight
{
    /// <summary>The views the explorer can open on a sensor.</summary>
    public enum CvsSensorViewKind
    {
    }
}

namespace Cognex.InSight.Web.WebDisplay.WebDisplayHelper
{
    /// <summary>The stand-in has no web display.</summary>
    public static class WebDisplayInfo
    {
    }
}

namespace Cognex.Cnx.Common
{
    /// <summary>The outcome of a device operation.</summary>
    public enum CnxResult
    {
    }
}
