namespace DorraTra.Models
{
    // The tabs of Move Lots.
    public enum MoveLotType
    {
        /// <summary>
        /// Members take the values 0, 1 and 2 in this order, so reordering them changes those
        /// values.
        /// </summary>
        Production,
        Packing,
        Other
    }
}
