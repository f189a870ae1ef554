/*
 * Holds the combinable target flags of a serialization run, plus a file header.
 */
using System;

public class SerializationContext {

	[Flags]
	public enum Context : int {
		Savegame = 1,
		Blueprint = 2,
		Scenario = 4,
    }

    public SerializationContext(Context contextFlag) {
    	this.contextFlag = contextFlag;
    }

    public Context contextFlag {
    	get;
    	private set;
    }

    ///<summary>Includes.. check</summary>
    public bool isContext(Context contextFlag) {
    	// True if any of the given flags is set, so passing 0 always gives false.
    	return (this.contextFlag & contextFlag) != 0;
    }

    public FileHeader header;

}
