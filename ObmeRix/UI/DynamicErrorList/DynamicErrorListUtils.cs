/*
 * Toolbar helpers for the error list: timed blinking of tool strip items, color inversion and
 * high-quality image resizing. Blinking keeps one WinForms timer per item in a static dictionary.
 * Each tick toggles the background, and a counter disposes the timer once the limit is reached.
 * Disposal, whether it comes from the timer ending or from StopBlinking, restores the saved colors
 * and removes the dictionary entry, so the item can blink again later.
 */
using System.Collections.Generic;
using System.Drawing;
using Color = System.Drawing.Color;
using System.Windows.Forms;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;
using EvbenorReportsLibrary.AnalyzerReport.Enums;
using System.Windows.Input;
using Keyboard = System.Windows.Input.Keyboard;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    internal class DynamicErrorListUtils
	{
        /// <summary>
        /// Maps each blinking item to its timer. The entry exists exactly from StartBlinking until
        /// that timer is disposed.
        /// </summary>
        private static Dictionary<object, Timer> _blinkingItems = new Dictionary<object, Timer>();
        private const int BlinkInterval = 1000;

        /// <summary>
        /// Метод, отвечающий за мигание кнопки.
        /// Используется таймер, после timeSec итераций - остановка
        /// </summary>
        /// <param name="button">Кнопка для мигания</param>
        /// <param name="timeSec">Время работы мигания в секундах</param>
        public static void StartBlinking(ToolStripItem button, int timeSec, int sec = BlinkInterval)
        {
            // A second call on an item that is already blinking is ignored rather than restarting
            // or extending it.
            if (_blinkingItems.ContainsKey(button))
            {
                return;
            }
            var highlightColor = Color.FromArgb(0, 120, 215);
            var colorBackground = button.BackColor;
            var colorForeground = button.ForeColor;
            // Message level buttons blink in their own bar color at alpha 191; other items blink
            // in the theme's pressed-button background.
            highlightColor = (button is ToolStripMessageLevelButton) ? Color.FromArgb(191, (button as ToolStripMessageLevelButton).BarColor) : ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.ToolStripPressedButtonBackground).Value;

            var isHighlited = false;
            var counter = 0;
            var timer = new Timer { Interval = sec };
            // sec goes into Timer.Interval, so it is milliseconds. With timeSec 5, ticks 1 to 5
            // raise the counter to 5 and tick 6 disposes the timer, so about six toggles happen at
            // the default 1000 ms.
            timer.Tick += (x, y) => { Timer_Tick(button, highlightColor, colorBackground, colorForeground, ref isHighlited); Timer_CheckEnd(timer, timeSec, ref counter); };
            // Colors saved before blinking began are restored here, so the item never stays
            // highlighted after the timer is disposed.
            timer.Disposed += (x, y) => { Timer_Disposed(colorBackground, colorForeground, button); };
            timer.Start();
            _blinkingItems.Add(button, timer);
        }

        public static void StopBlinking(ToolStripItem button)
        {
            if (!_blinkingItems.ContainsKey(button))
            {
                return;
            }
            // Dispose raises Disposed, whose handler restores the colors and removes this entry
            // from the dictionary.
            _blinkingItems[button].Stop();
            _blinkingItems[button].Dispose();
        }


        /// <summary>
        /// Высчитывает цвет, обратный данному.
        /// </summary>
        /// <param name="color">Цвет</param>
        /// <returns>Color - обратный цвет</returns>
        public static Color InversionColor(Color color)
        {
            // Alpha is kept and each RGB channel is mirrored: (255, 0, 120, 215) becomes (255,
            // 255, 135, 40).
            return Color.FromArgb(color.A, (255 - color.R), (255 - color.G), (255 - color.B));
        }

        private static void Timer_Disposed(Color defaultHighlight, Color defaultForeground, ToolStripItem button)
        {
            button.BackColor = defaultHighlight;
            button.ForeColor = defaultForeground;
            _blinkingItems.Remove(button);
        }

        private static void Timer_CheckEnd(Timer timer, int timeSec, ref int count)
        {
            // The check runs after that tick's toggle, so the timer ends on tick timeSec + 1.
            if (count >= timeSec)
            {
                timer.Stop();
                timer.Dispose();
                return;
            }
            count++;
        }

        /// <summary>
        /// Действия над кнопкой в таймере мигания.
        /// </summary>
        private static void Timer_Tick(ToolStripItem button, Color highlightColor, Color colorBackground, Color foreColor, ref bool isHighlited)
        {
            isHighlited = !isHighlited;
            // Only the background alternates; the foreground is touched only when it is restored
            // on disposal.
            button.BackColor = isHighlited ? highlightColor : colorBackground;
        }

        /// <summary>
        /// Возвращает копию даннного изображения резмером size.
        /// </summary>
        /// <param name="image">Изображение</param>
        /// <param name="size">Размер</param>
        /// <returns>Image - копия данного изображения размером size</returns>
        public static Image ResizeImage(Image image, Size size)
        {
            var destRect = new Rectangle(0, 0, size.Width, size.Height);
            // The caller owns the returned bitmap; the source image is only read.
            var destBitmap = new Bitmap(size.Width, size.Height);

            // Copying the source DPI keeps the physical size consistent with the original.
            destBitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (var graphics = Graphics.FromImage(destBitmap))
            {
                // SourceCopy writes the source pixels, alpha included, instead of blending them
                // over the empty bitmap.
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                using (var wrapMode = new System.Drawing.Imaging.ImageAttributes())
                {
                    // Mirrored tiling at the edges keeps bicubic sampling from pulling in
                    // transparent pixels from outside the image, which would leave a faint border.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height,
                                        GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destBitmap;
        }
    }
}
