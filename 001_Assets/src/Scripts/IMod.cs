// A mod found by the ModManager: it is identified by Identifier, shown with Name and Description, and told when the
// player turns it on or off.
public interface IMod {

	string Identifier { get; }

	string Name { get; }

	string Description { get; }

	void onEnabled();

	void onDisabled();

}
