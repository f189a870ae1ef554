/*
 * Lists the park job agency's open jobs, and each job draws its own debug UI.
 */
using UnityEngine;

public class JobAgencyMenu : DebugWindow
{
    protected override void drawUI()
    {
        foreach (Job job in (System.Collections.Generic.IEnumerable<Job>) this.gameController.park.jobAgency.getJobList())
            job.drawDebugUI();
    }

    public override string getName()
    {
        return "Open Jobs";
    }
}
