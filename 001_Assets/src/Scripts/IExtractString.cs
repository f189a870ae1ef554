using System.Collections.Generic;

// Something that has texts to be translated: extractString() lists them for the translation files.
public interface IExtractString
{
    IEnumerable<string> extractString();
}
