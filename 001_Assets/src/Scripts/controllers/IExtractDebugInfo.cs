// An object the cursor debug viewer can describe.
public interface IExtractDebugInfo
{
    string getDebugInfo();
}
