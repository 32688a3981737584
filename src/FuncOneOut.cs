/// <summary>
/// A function taking one input and one out parameter, returning a value.
/// </summary>
public delegate V FuncOneOut<in T, U, out V>(T input, out U output);
