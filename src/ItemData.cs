/// <summary>
/// Shop item data with a diamond cost, where subclasses decide what onBuy does.
/// </summary>
public abstract class ItemData {
    public int id;
    public string title;
    public string des;
    public string iconName;
    public int diamond;

    public abstract void onBuy();
}
