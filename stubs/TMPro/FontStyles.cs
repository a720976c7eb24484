// Stand-in for TMPro (TextMeshPro), written for this project: font styles.
using System;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }
}
