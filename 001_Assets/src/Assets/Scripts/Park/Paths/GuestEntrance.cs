using System.Collections.Generic;

// The path tiles inside the park entrance gate, where guests enter and leave the park. Nothing can be attached to them.
public class GuestEntrance : Path
{
	public override List<PathAttachmentPoint> getAttachmentPoints(PathAttachment forPathAttachment)
	{
		return new List<PathAttachmentPoint>();
	}
}
