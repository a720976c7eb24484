// Stand-in for TMPro (TextMeshPro), written for this project: text alignments.
namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Left = 4097, Center = 514 }
}
