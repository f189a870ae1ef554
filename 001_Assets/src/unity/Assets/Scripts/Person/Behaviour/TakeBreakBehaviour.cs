/*
 * Sends a tired employee to a staff room chosen before the behaviour is enabled. If none is
 * reachable, it fails without ever enabling. The tree walks to the room's entrance and counts the
 * person as inside when the rest node starts. Tiredness then drains until low enough, the room's
 * served count rises, and leaving lowers the inside count again.
 */
using System;
using UnityEngine;

/// <summary>
/// A tired employee walks to the closest reachable staff room and rests inside until no longer tired.
/// </summary>
public class TakeBreakBehaviour : TreeBehaviour
{
    private const float restingDuration = 30f;

    /// <summary>
    /// A room set before the switch is kept; otherwise one is searched for. Leaving resets the
    /// field, so the next break searches again.
    /// </summary>
    [NonSerialized, SerializedReference]
    public StaffRoom staffRoom;

    private bool isInside;

    protected override BehaviourTree.Node setupTree()
    {
        return new BehaviourTree.Sequence(
            new FindBlockPathAction("targetPosition", "path"),
            new FollowBlockPathAction("path"),
            new DelegateAction((deltaTime, dataContext) => {
                // Tiredness drops by 1/30 per second; from 0.9 it reaches 0.01 after about 26.7
                // seconds.
                person.Tiredness -= deltaTime / restingDuration;
                if (person.Tiredness > 0.01f)
                    return BehaviourTree.Node.Result.RUNNING;
                staffRoom.increaseStaffServedCount();
                return BehaviourTree.Node.Result.SUCCESS;
            }, dataContext => {
                person.velocity = Vector3.zero;
                person.setAnimationSpeedFromWalkingSpeed(0f);
                // isInside records the increment, so onChangeAwayFromThisBehaviour undoes it only
                // after entering.
                staffRoom.increaseStaffInsideCount();
                isInside = true;
            })
        );
    }

    public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized)
    {
        if (staffRoom == null)
            staffRoom = findClosestStaffRoom();

        if (staffRoom == null)
        {
            // Failing before base.onChangeToThisBehaviour leaves the behaviour disabled and skips
            // Initialize.
            onFailed();
            return;
        }

        base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        isInside = false;
        dataContext.set("targetPosition", staffRoom.entrance.centerPosition);
    }

    private StaffRoom findClosestStaffRoom()
    {
        StaffRoom closest = null;
        float closestDistance = float.MaxValue;
        // Takes the nearest staff room by straight-line distance among those with an entrance
        // employees can reach; on a tie the first one found wins.
        foreach (UtilityBuilding building in gameController.park.getUtilityBuildings())
        {
            StaffRoom room = building as StaffRoom;
            if (room == null || room.entrance == null ||
                !ConnectivityMapper.Instance.canReachEmployees(person.transform.position, room.entrance.centerPosition))
                continue;

            float distance = Vector3.Distance(person.transform.position, room.entrance.centerPosition);
            if (distance < closestDistance)
            {
                closest = room;
                closestDistance = distance;
            }
        }
        return closest;
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();

        if (isInside && staffRoom != null)
            staffRoom.decreaseStaffInsideCount();
        isInside = false;
        staffRoom = null;
    }

    public override string getDescription()
    {
        return isInside ? I18N.GetString("Taking a break") : I18N.GetString("Heading for {0}", staffRoom.getCustomizedName());
    }
}
