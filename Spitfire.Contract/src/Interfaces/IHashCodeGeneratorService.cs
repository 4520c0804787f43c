namespace Spitfire.Contract.Interfaces
{
    /// <summary>
    /// Provides a unique hashcode based on the input. The hashcode is generated on the 
    /// int[] provided as an input. So, for a given set of inputs, the same hash code is
    /// returned each time. Also, the order of the input is considered. So, different orderings of the 
    /// same data provide different hashcodes.
    /// </summary>
    public interface IHashCodeGeneratorService
    {
        /// <summary>
        /// Equal arrays in the same order give the same value; reordering, as in 1,2 against 2,1,
        /// gives different values.
        /// </summary>
        int GetHashCodeOrderDependent(int[] input);
    }
}
