/*
 * Collects error messages as a list of strings and formats them as one text: a single message
 * unchanged, several messages numbered one per line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
#pragma warning disable 1591

namespace qualenix {
    public class Errors : List<string>, IDisposable {
        /// <summary>
        /// An empty list yields an empty string; two messages "a" and "b" give "1. a", a newline,
        /// then "2. b".
        /// </summary>
        public override string ToString() {
            var prefix = new StringBuilder();
            if (this.Count == 1) {
                prefix.Append(this[0]);
            } else

                for (int i = 0; i < this.Count; i++) {
                    if (i > 0)
                        prefix.Append('\n');
                    prefix.Append(i + 1);
                    prefix.Append(". ");
                    prefix.Append(this[i]);
                }

            return prefix.ToString();
        }

        public void Dispose() {
        }
    }
}
