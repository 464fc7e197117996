/*
 * Carries a cancelable event's data: the Method that raised it and the Item it acts on, with the
 * initial cancel flag passed to CancelEventArgs.
 */
using System.ComponentModel;
#pragma warning disable 1591

namespace qualenix {

    public class MethodEventArgs : CancelEventArgs {
        /// <summary>
        /// Источник события
        /// </summary>
        public Method Method { get; set; }
        public Item Context { get; set; }
        public MethodEventArgs(Method method, Item context, bool cancel) : base(cancel) {
            Method = method;
            Context = context;
        }
    }

}
