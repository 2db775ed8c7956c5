/// <summary>
/// Mission step type that adds nothing to Mis_Item, so its ActiveIt throws.
/// </summary>
public class Mis_End : Mis_Item
{
}
