/// <summary>An image badge that opens Url when clicked; Name is shown under it.</summary>
public class WebLink : Image
{
    public string Name;
    public string Url;
}
