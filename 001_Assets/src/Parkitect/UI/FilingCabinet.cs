/// <summary>
/// Holds one public filter string and defines no behavior.
/// </summary>
public class WordFilter 
{
    public string filterString;
}
