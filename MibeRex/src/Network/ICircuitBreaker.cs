namespace MibeRex.Network
{
    /// <summary>
    /// Checked before every request; an open circuit refuses the request.
    /// </summary>
    public interface ICircuitBreaker
    {
        CircuitStatus CheckCircuit();
    }
}
