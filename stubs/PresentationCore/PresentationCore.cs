// Stand-in for WPF's PresentationCore, which Mono lacks, for the test run only (the parts build
// against the real reference assemblies). It holds just the type of BitmapTool's static
// ErrorMaskBitmap field, so that BitmapTool loads under Mono and its helpers that use no WPF type
// (IsImageDamage, ImageOverlay) run; every WPF job stays unrun here.
namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource
    {
    }
}
