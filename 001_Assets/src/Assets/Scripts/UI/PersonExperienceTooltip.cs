/*
 * Collapsible world tooltip for one recorded experience of a person. setExperience shows the time
 * since the person entered the park and anchors the experience description at the experience's
 * position.
 */
using UnityEngine.UI;

namespace  Parkitect.UI
{
    public class PersonExperienceTooltip : WorldTooltip
    {
	    public Person person { get; private set; }
	    public Experience experience { get; private set; }

	    public Text timestampText;
	    
	    protected override void Awake()
	    {
		    base.Awake();

		    setCollapsible(true);
	    }

	    public void setExperience(Person person, Experience experience)
	    {
		    this.person = person;
		    this.experience = experience;

		    timestampText.text = TextUtility.formatTime(experience.timeStamp - person.parkEnterTime);
            
		    setData(experience.position, experience.getDescription());
	    }
    }
}
