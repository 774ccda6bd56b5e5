// Stand-in for the Android host: Android.Text char sequences, filters and text events.
using System;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        TextVariationPassword = 128
    }

    public enum SpanTypes
    {
        ExclusiveExclusive = 33
    }

    public interface ISpanned : Java.Lang.ICharSequence
    {
        int Length();

        char CharAt(int index);
    }

    public class SpannedString : Java.Lang.Object, ISpanned
    {
        private readonly string text;

        public SpannedString(string text)
        {
            this.text = text ?? string.Empty;
        }

        public int Length()
        {
            return text.Length;
        }

        public char CharAt(int index)
        {
            return text[index];
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class SpannableString : SpannedString
    {
        public SpannableString(string text) : base(text)
        {
        }

        /// <summary>
        /// Attaches nothing here, so no span styles the text. Android marks the text from start to
        /// end with the span.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
        }
    }

    /// <summary>
    /// Android's Editable is an interface for changeable text; here it is a sealed class holding
    /// fixed text.
    /// </summary>
    public sealed class Editable : SpannedString
    {
        internal Editable(string text) : base(text)
        {
        }
    }

    public interface IInputFilter
    {
        Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(Java.Lang.ICharSequence text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public Java.Lang.ICharSequence Text { get; }

        public int Start { get; }

        public int BeforeCount { get; }

        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(Editable editable)
        {
            Editable = editable;
        }

        public Editable Editable { get; }
    }
}
