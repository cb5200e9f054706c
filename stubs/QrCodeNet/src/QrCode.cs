// Stand-in for QrCode.Net (assembly Gma.QrCodeNet.Encoding), written for this project because the package
// is not served. It holds only what WpfCClient's QR page uses: the QrCodeImgControl showing its Text as a QR
// code, its GetQrMatrix(), and the DrawingBrushRenderer that turns the matrix into a bitmap. The code is
// encoded by the served QRCoder package.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Gma.QrCodeNet.Encoding.Windows.Render;
using QRCoder;

namespace Gma.QrCodeNet.Encoding
{
  /// <summary>
  /// The modules of a QR code without its quiet zone; true is a dark module.
  /// </summary>
  public class BitMatrix
  {
    private readonly bool[,] _modules;

    public BitMatrix(bool[,] modules)
    {
      _modules = modules;
    }

    public int Width { get { return _modules.GetLength(0); } }

    public bool this[int i, int j] { get { return _modules[i, j]; } }

    /// <summary>
    /// Encodes the text (error correction level M).
    /// </summary>
    public static BitMatrix Encode(string text)
    {
      var data = new QRCodeGenerator().CreateQrCode(text ?? "", QRCodeGenerator.ECCLevel.M);
      // QRCoder's matrix carries a 4-module quiet zone on each side.
      int size = data.ModuleMatrix.Count - 8;
      var modules = new bool[size, size];
      for (int y = 0; y < size; y++)
        for (int x = 0; x < size; x++)
          modules[x, y] = data.ModuleMatrix[y + 4][x + 4];
      return new BitMatrix(modules);
    }
  }
}

namespace Gma.QrCodeNet.Encoding.Windows.Render
{
  public enum QuietZoneModules
  {
    Zero = 0,
    Two = 2,
    Four = 4
  }

  /// <summary>
  /// Each module drawn as a square of the given number of pixels, with a quiet zone around the code.
  /// </summary>
  public class FixedModuleSize
  {
    public FixedModuleSize(int moduleSizeInPixels, QuietZoneModules quietZoneModules)
    {
      ModuleSize = moduleSizeInPixels;
      QuietZoneModules = quietZoneModules;
    }

    public int ModuleSize { get; private set; }
    public QuietZoneModules QuietZoneModules { get; private set; }
  }

  public class DrawingBrushRenderer
  {
    private readonly FixedModuleSize _size;
    private readonly Color _dark;
    private readonly Color _light;

    public DrawingBrushRenderer(FixedModuleSize size, Brush darkBrush, Brush lightBrush)
    {
      _size = size;
      _dark = ((SolidColorBrush)darkBrush).Color;
      _light = ((SolidColorBrush)lightBrush).Color;
    }

    /// <summary>
    /// The code as a 32-bit bitmap at the given resolution (dpi.X, dpi.Y).
    /// </summary>
    public BitmapSource WriteToBitmapSource(BitMatrix matrix, Point dpi)
    {
      int module = _size.ModuleSize, quiet = (int)_size.QuietZoneModules;
      int side = (matrix.Width + 2 * quiet) * module;
      var pixels = new int[side * side];
      int dark = _dark.R << 16 | _dark.G << 8 | _dark.B, light = _light.R << 16 | _light.G << 8 | _light.B;
      for (int y = 0; y < side; y++)
        for (int x = 0; x < side; x++)
        {
          int i = x / module - quiet, j = y / module - quiet;
          bool isDark = i >= 0 && j >= 0 && i < matrix.Width && j < matrix.Width && matrix[i, j];
          pixels[y * side + x] = isDark ? dark : light;
        }
      return BitmapSource.Create(side, side, dpi.X, dpi.Y, PixelFormats.Bgr32, null, pixels, side * 4);
    }
  }
}

namespace Gma.QrCodeNet.Encoding.Windows.WPF
{
  /// <summary>
  /// Shows Text as a QR code, stretched to the control's size.
  /// </summary>
  public class QrCodeImgControl : Image
  {
    public static readonly DependencyProperty TextProperty =
      DependencyProperty.Register("Text", typeof(string), typeof(QrCodeImgControl),
        new PropertyMetadata(null, (d, e) => ((QrCodeImgControl)d).Update()));

    public QrCodeImgControl()
    {
      RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
      Update();
    }

    public string Text
    {
      get { return (string)GetValue(TextProperty); }
      set { SetValue(TextProperty, value); }
    }

    public BitMatrix GetQrMatrix()
    {
      return BitMatrix.Encode(Text);
    }

    private void Update()
    {
      Source = new DrawingBrushRenderer(new FixedModuleSize(1, QuietZoneModules.Two), Brushes.Black, Brushes.White)
        .WriteToBitmapSource(GetQrMatrix(), new Point(96, 96));
    }
  }
}
