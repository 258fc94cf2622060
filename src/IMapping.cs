namespace EvteBex
{
    /// <summary>
    /// Marks an Entity Framework configuration class that Context&lt;T&gt;.OnModelCreating registers.
    /// </summary>
    public interface IMapping
    {
    }
}
