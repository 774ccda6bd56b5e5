/*
 * Turns text that contains a <hl>…</hl> pair into a SpannableString with the tags removed and the
 * enclosed part colored.
 */
using Android.App;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;

namespace ECGSmartTrainer
{
    class TextFormatter
    {
        public static SpannableString Format(string text, Color foregroundColor)
        {
            // start is taken before any tag is removed and stays valid because it is the first
            // <hl>. end is searched after <hl> removal and indexes the final text when no </hl>
            // comes before the first <hl>. For example, "Press <hl>Start</hl> now" gives start 6
            // and end 11, which colors "Start" in "Press Start now".
            var start = text.IndexOf("<hl>");
            text = text.Replace("<hl>", "");
            var end = start != -1 ? text.IndexOf("</hl>", start) : -1;
            text = text.Replace("</hl>", "");

            SpannableString spanTxt = new SpannableString(text);
            // Without a <hl>, no span is set, though every tag is still stripped; only the first
            // pair is colored.
            if (start != -1 && end != -1)
                spanTxt.SetSpan(new ForegroundColorSpan(foregroundColor), start, end, SpanTypes.ExclusiveExclusive);
            return spanTxt;
        }
    }
}
