namespace PelraVio
{
    /// <summary>
    /// Quotient and remainder of Math's string long division.
    /// </summary>
    public class DivisionResult
    {
        public string Quotient;
        public string Remainder;
    }
}
