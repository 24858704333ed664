// Stand-in for UnityEngine.UI.GridLayoutGroup (Unity UI): a grid layout; holds cell size, spacing and constraint.
namespace UnityEngine.UI
{
    /// <summary>
    /// The setters here only store the value; in Unity they also mark the layout for rebuild.
    /// </summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        [SerializeField] Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] Vector2 m_Spacing;
        [SerializeField] Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] int m_ConstraintCount = 2;

        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
        public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Mathf.Max(1, value); } }
    }
}
