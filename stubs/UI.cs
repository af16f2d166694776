// Stand-in for Unity's UnityEngine.UI and TextMeshPro (TMPro), not Unity: the controls' values, set by the host
// as a player moves them.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        public float value;
    }
}

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
    }

    public class TMP_Dropdown : MonoBehaviour
    {
        public class OptionData
        {
            public string text;
        }

        public List<OptionData> options = new List<OptionData>();

        public void AddOptions(List<string> options) => this.options.AddRange(options.Select(o => new OptionData { text = o }));
    }
}
