namespace Privora.IO.Contract
{
    /// <summary>
    /// Group of lines about one stop point.
    /// </summary>
    [System.Serializable]
    public class QPGroup : Group
    {
        public QPLine PLine { get; set; }

        public QLLine LLine { get; set; }

    }
}
