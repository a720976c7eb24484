// Stand-in for TMPro (TextMeshPro), written for this project: a TextMeshPro text on a UI canvas.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text { }
}
