// Something that a resource purchase popup buys for (the building that asked for it).
public interface IPurchase
{
}
