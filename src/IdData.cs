/// <summary>
/// A pressed object (its instance id) and the time of the press.
/// </summary>
public class IdData {
	public int id;
	public float time;
}
