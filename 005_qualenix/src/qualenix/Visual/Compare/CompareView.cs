/*
 * Shows two XML versions side by side in read-only monospace boxes and tints the lines that have
 * no counterpart in the other version. The constructor splits each document into lines, Compare
 * marks the changed lines and publishes their indexes as LeftChanges and RightChanges, and then
 * Fill colors them. Lines match only when their text is identical, including indentation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Linq;

namespace qualenix
{
    /// <summary>
    /// Сравнение двух версий XML (изменения класса или объекта в архиве): обе версии рядом,
    /// строки, которых нет в другой версии, выделены цветом. Общие строки находятся как
    /// наибольшая общая подпоследовательность строк.
    /// </summary>
    public class CompareView : QualenixControl
    {
        private static readonly Color ChangedColor = Color.MistyRose;
        private readonly SplitContainer split;
        private readonly RichTextBox leftText;
        private readonly RichTextBox rightText;

        public CompareView(xmlDocument doc1, xmlDocument doc2, ItemType type, string label1, string label2)
        {
            ItemType = type;
            split = new SplitContainer { Dock = DockStyle.Fill };
            leftText = CreateText(split.Panel1, label1);
            rightText = CreateText(split.Panel2, label2);
            Controls.Add(split);
            Size = new Size(900, 600);

            string[] left = GetLines(doc1);
            string[] right = GetLines(doc2);
            bool[] leftChanged, rightChanged;
            Compare(left, right, out leftChanged, out rightChanged);
            Fill(leftText, left, leftChanged);
            Fill(rightText, right, rightChanged);
        }

        /// <summary>
        /// Вид сравниваемого элемента (класс или объект).
        /// </summary>
        public ItemType ItemType { get; private set; }

        /// <summary>
        /// Номера строк левой и правой версии, которых нет в другой.
        /// </summary>
        public int[] LeftChanges { get; private set; }

        public int[] RightChanges { get; private set; }

        private static RichTextBox CreateText(Control parent, string label)
        {
            var text = new RichTextBox
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                WordWrap = false,
                Font = new Font(FontFamily.GenericMonospace, 9F)
            };
            parent.Controls.Add(text);
            parent.Controls.Add(new Label { Text = label, Dock = DockStyle.Top, Height = 20 });
            return text;
        }

        /// <summary>
        /// Документ с отступами, по строке на элемент; нечитаемый текст берётся как есть.
        /// </summary>
        private static string[] GetLines(xmlDocument doc)
        {
            // A null document or root gives empty text, which Split turns into a single empty
            // line.
            string xml = doc == null || doc.Root == null ? string.Empty : doc.Root.XML;
            try
            {
                // Reprinting puts each element on its own indented line so the diff works per
                // element. Text that does not parse, empty text included, is kept as is.
                xml = XElement.Parse(xml).ToString();
            }
            catch (Exception)
            {
            }
            return xml.Replace("\r", string.Empty).Split('\n');
        }

        private void Compare(string[] left, string[] right, out bool[] leftChanged, out bool[] rightChanged)
        {
            int n = left.Length, m = right.Length;
            // lcs[i, j] is the common-subsequence length of left[i..] and right[j..]. The extra
            // row and column stay zero, which stands for an empty suffix.
            int[,] lcs = new int[n + 1, m + 1];
            for (int i = n - 1; i >= 0; i--)
                for (int j = m - 1; j >= 0; j--)
                    lcs[i, j] = left[i] == right[j] ? lcs[i + 1, j + 1] + 1 : Math.Max(lcs[i + 1, j], lcs[i, j + 1]);

            leftChanged = new bool[n];
            rightChanged = new bool[m];
            int a = 0, b = 0;
            // Equal lines are kept; otherwise the side whose skip keeps the longer common part is
            // marked, and ties mark the left side. For left [a, b, c] and right [a, c], a matches,
            // then lcs[2,1]=1 beats lcs[1,2]=0 so b is marked, then c matches, giving LeftChanges
            // [1].
            while (a < n && b < m)
            {
                if (left[a] == right[b]) { a++; b++; }
                else if (lcs[a + 1, b] >= lcs[a, b + 1]) leftChanged[a++] = true;
                else rightChanged[b++] = true;
            }
            while (a < n) leftChanged[a++] = true;
            while (b < m) rightChanged[b++] = true;

            LeftChanges = Indexes(leftChanged);
            RightChanges = Indexes(rightChanged);
        }

        private static int[] Indexes(bool[] flags)
        {
            var res = new List<int>();
            for (int i = 0; i < flags.Length; i++)
                if (flags[i]) res.Add(i);
            return res.ToArray();
        }

        private static void Fill(RichTextBox text, string[] lines, bool[] changed)
        {
            text.Lines = lines;
            for (int i = 0; i < lines.Length; i++)
            {
                if (!changed[i]) continue;
                // A line the box cannot map returns -1 and is skipped.
                int start = text.GetFirstCharIndexFromLine(i);
                if (start < 0) continue;
                text.Select(start, lines[i].Length);
                text.SelectionBackColor = ChangedColor;
            }
            text.Select(0, 0);
        }
    }
}
