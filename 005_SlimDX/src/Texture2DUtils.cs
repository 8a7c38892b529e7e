/// <summary>
/// Declares a public class that has no members and no behavior.
/// </summary>
public class Texture2DUtils
{
}
