// Stand-in for TouchScript: the touch manager raises PointersAdded with a Touch pointer for each
// touch that the host feeds in (the player's "touch x y" line).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TouchScript
{
    using TouchScript.Pointers;

    public class PointerEventArgs : EventArgs
    {
        public IList<Pointer> Pointers { get; private set; }
        public PointerEventArgs(IList<Pointer> pointers) { Pointers = pointers; }
    }
}

namespace TouchScript.Pointers
{
    public class Pointer
    {
        public enum PointerType { Touch }
        public PointerType Type { get; private set; }
        public Vector2 Position { get; private set; }
        public Pointer(PointerType type, Vector2 position) { Type = type; Position = position; }
    }
}

namespace TouchScript.Core
{
    using TouchScript.Pointers;

    public class TouchManagerInstance
    {
        static TouchManagerInstance instance;
        public static TouchManagerInstance Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TouchManagerInstance();
                    Host.Touched += instance.Touch;
                }
                return instance;
            }
        }

        public event EventHandler<PointerEventArgs> PointersAdded;

        /// <summary>
        /// Each fed touch is raised at once as one Touch pointer, outside the frame loop;
        /// TouchScript raises PointersAdded during its own update.
        /// </summary>
        void Touch(Vector2 position)
        {
            EventHandler<PointerEventArgs> added = PointersAdded;
            if (added != null) added(this, new PointerEventArgs(new[] { new Pointer(Pointer.PointerType.Touch, position) }));
        }
    }
}
