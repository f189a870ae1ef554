/*
 * Base for serialized campaigns that record the park time they started and how long they run.
 * Subclasses supply ticking, start and end, cost, name, setup check, runtime options and ending
 * texts.
 */
using UnityEngine;


public abstract class AbstractCampaign : SerializedRawObject
{
	[Serialized]
	public int started;
	[Serialized]
	public int runTime;
	public int runningFor{ get{ return ParkInfo.ParkTime - started;}}
	/// <summary>
	/// Negative while running; with started 100, runTime 50 and ParkTime 120, runningFor is 20 and
	/// endedFor is -30.
	/// </summary>
	public int endedFor{ get{ return ParkInfo.ParkTime - (started + runTime);}}

	//Functions
	public void setRunTime(int runTime){
		this.runTime = runTime;
	}

	//Abstract Functions
	public abstract void tick();
	public abstract void start();
	public abstract void end();
	public abstract float getCost();
	public abstract string getName();
	public abstract bool isFullySetUp();
	public abstract int[] getRuntimes();
	public abstract string getEndingNotificationText();
	public abstract string getEndingNotificationAdditionalText();
	public abstract bool sameCampaign(AbstractCampaign other);

	protected AbstractCampaign ()
	{
	}
}
