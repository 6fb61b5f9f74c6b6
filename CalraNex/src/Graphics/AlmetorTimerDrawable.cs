/*
 * Draws a circular countdown dial from four settable properties: a dark disc, a grey track ring,
 * an arc for the remaining fraction of TotalDuration, sixty ticks and TimerText in the centre.
 * Draw reads the properties on each call and keeps no other state.
 */
using Microsoft.Maui.Graphics;

namespace CalraNex.Graphics;

public class AlmetorTimerDrawable : IDrawable
{
    public TimeSpan TotalDuration { get; set; } = TimeSpan.FromMinutes(1);
    public TimeSpan TimeRemaining { get; set; } = TimeSpan.FromMinutes(1);
    public string TimerText { get; set; } = "01:00";
    public bool IsTimeUp { get; set; }

    private const float RingStroke = 5f;
    private const float TickOuter = 1f;
    private const int TickCount = 60;

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        var cx = dirtyRect.Center.X;
        var cy = dirtyRect.Center.Y;
        // The radius fits the smaller centre coordinate minus the stroke and a 2-unit margin. For
        // a 200×160 rect at the origin, it is 80 - 5 - 2 = 73.
        var radius = MathF.Min(cx, cy) - RingStroke - 2f;

        // Background circle (dark fill)
        canvas.FillColor = Color.FromArgb("#1C1C1E");
        canvas.FillCircle(cx, cy, radius);

        // Track ring (dim grey)
        canvas.StrokeColor = Color.FromArgb("#3A3A3C");
        canvas.StrokeSize = RingStroke;
        canvas.DrawCircle(cx, cy, radius);

        // Progress arc
        var ratio = TotalDuration.TotalSeconds > 0
            ? Math.Clamp(TimeRemaining.TotalSeconds / TotalDuration.TotalSeconds, 0, 1)
            : 0;

        // Exactly 15 s left of 60 gives a ratio of 0.25, which is orange. A zero TotalDuration
        // gives a ratio of 0 and no arc.
        Color arcColor = IsTimeUp
            ? Color.FromArgb("#FF453A")
            : ratio > 0.25
                ? Color.FromArgb("#0A84FF")
                : Color.FromArgb("#FF9F0A");

        if (ratio > 0)
        {
            // With 30 s left of 60, the sweep is 180, so the arc runs from -90 to the top at 90.
            float sweep = (float)(ratio * 360);
            float startAngle = 90f; // top = 90° in Maui coords
            float endAngle = 90f - sweep;

            canvas.StrokeColor = arcColor;
            canvas.StrokeSize = RingStroke;
            canvas.StrokeLineCap = LineCap.Round;
            canvas.DrawArc(cx - radius, cy - radius, radius * 2, radius * 2,
                           endAngle, startAngle, clockwise: false, closed: false);
        }

        // Tick marks
        float innerR = radius * 0.88f;
        float outerR = radius * 0.97f;
        for (int i = 0; i < TickCount; i++)
        {
            // Subtracting π/2 puts tick 0 at the top. Every fifth tick is major and starts at
            // 0.836 of the radius instead of 0.88.
            double angle = (2 * Math.PI * i / TickCount) - Math.PI / 2;
            bool isMajor = i % 5 == 0;

            float x1 = cx + (float)(Math.Cos(angle) * (isMajor ? innerR * 0.95f : innerR));
            float y1 = cy + (float)(Math.Sin(angle) * (isMajor ? innerR * 0.95f : innerR));
            float x2 = cx + (float)(Math.Cos(angle) * outerR);
            float y2 = cy + (float)(Math.Sin(angle) * outerR);

            canvas.StrokeColor = isMajor ? Color.FromArgb("#8E8E93") : Color.FromArgb("#48484A");
            canvas.StrokeSize = isMajor ? 1.5f : 0.8f;
            canvas.DrawLine(x1, y1, x2, y2);
        }

        // Center text
        canvas.FontColor = IsTimeUp ? Color.FromArgb("#FF453A") : Colors.White;
        canvas.FontSize = radius * 0.38f;
        canvas.Font = Microsoft.Maui.Graphics.Font.DefaultBold;
        canvas.DrawString(TimerText, dirtyRect,
                          HorizontalAlignment.Center, VerticalAlignment.Center,
                          TextFlow.OverflowBounds, 0);
    }
}
