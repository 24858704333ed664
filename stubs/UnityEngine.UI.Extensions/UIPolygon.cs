// Stand-in for UnityEngine.UI.Extensions.UIPolygon (Unity UI Extensions): a polygon graphic; holds its sides and
// vertex distances (nothing is drawn).
namespace UnityEngine.UI.Extensions
{
    public class UIPolygon : UIPrimitiveBase
    {
        public int sides = 3;
        // A distance a vertex plus the closing one, sized for the hexagon the code draws (the scene that set them is not here).
        public float[] VerticesDistances = new float[] { 1f, 1f, 1f, 1f, 1f, 1f, 1f };

        public void DrawPolygon(int vertices, float[] verticesDistances)
        {
            sides = vertices;
            VerticesDistances = verticesDistances;
        }
    }
}
