/*
 * Writes 256-pixel square PNG images named bg1.png to bg10.png into a folder, skipping any that
 * already exist. GenerateAll walks the indices and hands each one to CreateImage. CreateImage
 * draws one fixed pattern per index onto a DrawingVisual, using a faint translucent grey brush and
 * pen, and renders it into a bitmap. GenerateAll then encodes that bitmap as PNG.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;

public static class BackgroundGenerator
{
    // 使用方式：呼叫 GenerateAll(您的資料夾路徑)
    public static void GenerateAll(string folderPath)
    {
        // 確保資料夾存在
        Directory.CreateDirectory(folderPath);

        // 生成 10 張圖片
        for (int i = 1; i <= 10; i++)
        {
            // The loop index picks both the file name and the pattern, so bg3.png always holds the
            // grid drawn by case 3.
            string filePath = Path.Combine(folderPath, $"bg{i}.png");
            // 若檔案已存在則跳過 (可根據需求刪除此判斷以強制覆蓋)
            if (File.Exists(filePath)) continue;

            // 繪製並儲存
            RenderTargetBitmap bmp = CreateImage(i);
            // The using declaration closes the stream at the end of each loop pass.
            // FileMode.Create would truncate a file, but existing files are already skipped above.
            using var stream = new FileStream(filePath, FileMode.Create);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            encoder.Save(stream);
        }
    }

    /// <summary>
    /// Only theme values 1 to 10 draw anything. Any other value falls through the switch and yields
    /// a fully transparent 256 x 256 bitmap.
    /// </summary>
    private static RenderTargetBitmap CreateImage(int theme)
    {
        int size = 256;
        var drawingVisual = new DrawingVisual();
        // Commands are only recorded while the context is open, and disposing it commits them, so
        // Render below has to come after this block.
        using (var dc = drawingVisual.RenderOpen())
        {
            // 定義基本的畫筆與筆刷
            var brush = new SolidColorBrush(Color.FromArgb(40, 100, 100, 100));
            // Alpha values of 40 and 60 out of 255 keep both the fill and the 3-unit stroke mostly
            // transparent.
            var pen = new Pen(new SolidColorBrush(Color.FromArgb(60, 80, 80, 80)), 3);

            switch (theme)
            {
                case 1: // 幾何:圓
                    // size / 2 is integer division giving 128, so the radius-80 circle is centred
                    // and spans 48 to 208 on both axes.
                    dc.DrawEllipse(brush, null, new System.Windows.Point(size / 2, size / 2), 80, 80);
                    break;
                case 2: // 幾何:斜線
                    // Each line ends 100 pixels left of its start, giving 13 parallel slants for i
                    // = 0 to 240. The lower ends of the first few fall past the left edge and are
                    // clipped.
                    for (int i = 0; i < size; i += 20) dc.DrawLine(pen, new System.Windows.Point(i, 0), new System.Windows.Point(i - 100, size));
                    break;
                case 3: // 格線
                    // Steps of 30 give i = 0 to 240, so there are nine vertical and nine
                    // horizontal lines, and the last gap up to 256 is only 16 pixels.
                    for (int i = 0; i < size; i += 30)
                    {
                        dc.DrawLine(pen, new System.Windows.Point(i, 0), new System.Windows.Point(i, size));
                        dc.DrawLine(pen, new System.Windows.Point(0, i), new System.Windows.Point(size, i));
                    }
                    break;
                case 4: // 簡約風景 (簡化為幾何建築)
                    dc.DrawEllipse(brush, pen, new System.Windows.Point(128, 100), 50, 50); // 太陽
                    dc.DrawRectangle(brush, null, new System.Windows.Rect(110, 150, 40, 40)); // 房子
                    break;
                case 5: // 指南針
                    dc.DrawEllipse(null, pen, new System.Windows.Point(128, 128), 80, 80);
                    dc.DrawLine(pen, new System.Windows.Point(128, 128), new System.Windows.Point(128, 70));
                    dc.DrawLine(pen, new System.Windows.Point(128, 128), new System.Windows.Point(180, 128));
                    break;
                case 6: // 鐘
                    // Radii 60 and 100 make a tall ellipse reaching from y 28 to 228.
                    dc.DrawEllipse(null, pen, new System.Windows.Point(128, 128), 60, 100);
                    break;
                case 7: // 天氣 (簡化圖形)
                    dc.DrawEllipse(brush, null, new System.Windows.Point(128, 140), 70, 40); // 雲
                    dc.DrawLine(pen, new System.Windows.Point(60, 140), new System.Windows.Point(200, 140));
                    break;
                case 8: // 搜尋
                    var geo = new StreamGeometry();
                    using (var ctx = geo.Open())
                    {
                        // The figure is begun as filled and closed, so two LineTo calls are enough
                        // to outline a triangle. Freeze then locks the geometry before it is
                        // drawn.
                        ctx.BeginFigure(new System.Windows.Point(128, 40), true, true);
                        ctx.LineTo(new System.Windows.Point(200, 200), true, false);
                        ctx.LineTo(new System.Windows.Point(60, 200), true, false);
                    }
                    geo.Freeze();
                    dc.DrawGeometry(brush, null, geo);
                    break;
                case 9: // TimeTag
                    // Thirteen full-width ellipses centred at y 0 to 240 stack into bands, and the
                    // first one is half cut off at the top.
                    for (int i = 0; i < size; i += 20) dc.DrawEllipse(null, pen, new System.Windows.Point(128, i), 128, 20);
                    break;
                case 10: // TimeRange
                    dc.DrawRoundedRectangle(brush, null, new System.Windows.Rect(40, 80, 180, 100), 20, 20);
                    break;
            }
        }

        // At 96 DPI one device-independent unit is one pixel, so the 256-unit drawing fills the
        // bitmap exactly.
        var bmp = new RenderTargetBitmap(size, size, 96, 96, PixelFormats.Pbgra32);
        bmp.Render(drawingVisual);
        return bmp;
    }
}
