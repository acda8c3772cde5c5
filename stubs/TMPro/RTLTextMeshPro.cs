// Stand-in for the RTLTMPro package's right-to-left TextMeshPro text (asset-store package, not available from a registry).
using TMPro;

namespace RTLTMPro
{
    public class RTLTextMeshPro : TextMeshProUGUI { }
}
