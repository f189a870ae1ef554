/*
 * Keeps one person's experiences in a list. addExperience stores each one, then tells the person,
 * then OnNewExperience subscribers, and finally posts a notification when the person has
 * notifications on and a notification bar exists.
 */
using System.Collections.Generic;

/// <summary>
/// The experiences of one person in the order they happened.
/// </summary>
public class ExperienceLog
{
    public delegate void OnNewExperienceHandler(Experience experience);

    private readonly Person person;
    private readonly List<Experience> experiences = new List<Experience>();

    public event OnNewExperienceHandler OnNewExperience;

    public ExperienceLog(Person person)
    {
        this.person = person;
    }

    public void addExperience(Experience experience)
    {
        experiences.Add(experience);
        person.onNewExperience(experience);
        if (OnNewExperience != null)
            OnNewExperience(experience);
        if (person.triggerExperienceNotifications && Parkitect.UI.NotificationBar.Instance != null)
            Parkitect.UI.NotificationBar.Instance.addNotification(new Notification(person.getName(), experience.getDescription(), Notification.Type.DEFAULT, experience.position), true);
    }

    public List<Experience> getExperiences()
    {
        // Returns the live list, not a copy, so callers see later additions and any change they
        // make affects the log.
        return experiences;
    }
}
