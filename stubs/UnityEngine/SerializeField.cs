// Stand-in for UnityEngine (Unity engine), written for this project: an inspector attribute (no effect here, save that Instantiate and the data loader copy such fields).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
        public SerializeField() { }
    }
}
