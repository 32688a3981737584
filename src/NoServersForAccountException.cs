/// <summary>
/// Exception type with only a parameterless constructor, carrying no message.
/// </summary>
public class NoServersForAccountException : System.Exception
{
    public NoServersForAccountException() 
    {
    }
}
