using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace ZalneLia.Tests
{
    /// <summary>
    /// Answers the modal windows (message boxes and dialogs) that open while a step runs, as a user would.
    /// </summary>
    public static class Dialogs
    {
        /// <summary>
        /// Runs the step; each message box is recorded as "caption: text" and answered No (or OK);
        /// each other new form is given to the handler, which fills it and returns how to close it (null leaves it open).
        /// </summary>
        public static List<string> Answer(Action step, Func<Form, DialogResult?> handler = null, DialogResult messageAnswer = DialogResult.No)
        {
            var seen = new List<string>();
            var before = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            var handled = new HashSet<Form>();
            var stuck = new List<string>();
            DateTime deadline = DateTime.Now.AddMinutes(2);
            var timer = new Timer { Interval = 150 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (before.Contains(form) || handled.Contains(form) || !form.Visible) continue;
                    if (DateTime.Now > deadline)
                    {
                        // A window left open would wait for a user forever: close it and fail the step.
                        handled.Add(form);
                        stuck.Add(form.GetType().Name + " " + form.Text);
                        form.DialogResult = DialogResult.Cancel;
                        continue;
                    }
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null)
                    {
                        handled.Add(form);
                        seen.Add(form.Text + ": " + text.GetValue(form));
                        var buttons = (MessageBoxButtons)form.GetType().GetField("msgbox_buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                        form.DialogResult = buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel ? messageAnswer : DialogResult.OK;
                    }
                    else if (handler != null)
                    {
                        DialogResult? result = handler(form);
                        if (result.HasValue)
                        {
                            handled.Add(form);
                            form.DialogResult = result.Value;
                        }
                    }
                }
            };
            timer.Start();
            try
            {
                step();
                Application.DoEvents();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
            if (stuck.Count > 0) throw new TimeoutException("Left open: " + string.Join(", ", stuck));
            return seen;
        }
    }
}
