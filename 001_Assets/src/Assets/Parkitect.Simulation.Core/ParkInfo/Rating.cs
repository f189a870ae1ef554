/// <summary>
/// Plain record of one person's cleanliness, price and experience ratings.
/// </summary>
public class Rating
{
	public string ratingPersonName;
	public float cleanlinessRating;
	public float pricesRating;
	public float experiencesRating;
}
