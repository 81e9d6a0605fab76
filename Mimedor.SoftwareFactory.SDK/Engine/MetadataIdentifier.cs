namespace Mimedor.Engine;

/// <summary>
/// A designer's metadata id or name; converts to and from the plain string.
/// </summary>
public readonly struct MetadataIdentifier
{
    private readonly string _value;

    private MetadataIdentifier(string value)
    {
        _value = value;
    }

    public static implicit operator MetadataIdentifier(string value) => new(value);

    public static implicit operator string(MetadataIdentifier identifier) => identifier._value;

    public override string ToString() => _value;
}
