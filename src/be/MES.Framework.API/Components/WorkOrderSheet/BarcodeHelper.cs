/*
 * Turns a string into a Code 128 barcode PNG: ZXing encodes it into a BitMatrix, SkiaSharp paints
 * each module into a bitmap, and the bitmap is encoded as PNG bytes.
 */
using SkiaSharp;
using ZXing;
using ZXing.Common;

namespace MES.Framework.API.Components.WorkOrderSheet;

public static class BarcodeHelper
{
    public static byte[] GenerateCode128(string value, int width = 200, int height = 40)
    {
        var writer = new MultiFormatWriter();
        BitMatrix matrix = writer.encode(value, BarcodeFormat.CODE_128, width, height, new Dictionary<EncodeHintType, object>
        {
            { EncodeHintType.PURE_BARCODE, true },
            { EncodeHintType.MARGIN, 20 }
        });

        using var bitmap = new SKBitmap(matrix.Width, matrix.Height, isOpaque: false);
        for (int y = 0; y < matrix.Height; y++)
        {
            for (int x = 0; x < matrix.Width; x++)
            {
                // Every pixel is written black or white, so the output has no transparent pixels
                // even though the bitmap is created non-opaque.
                bitmap.SetPixel(x, y, matrix[x, y] ? SKColors.Black : SKColors.White);
            }
        }

        using var image = SKImage.FromBitmap(bitmap);
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }
}
