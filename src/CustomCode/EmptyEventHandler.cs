/*
 * Declares a parameterless void delegate in the CustomCode namespace.
 */
namespace CustomCode {
    public delegate void EmptyEventHandler();
}
