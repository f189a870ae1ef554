public interface ICustomizableName
{
	string getName();

	string getCustomizedName();
}
