// Stand-in for TextMesh Pro: a component that holds its text and draws nothing.
namespace TMPro;

public class TMP_Text : UnityEngine.Component { public string text; }
