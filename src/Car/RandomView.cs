// A component that can give its object a new random look (texture, and colour when asked).
public interface RandomView
{
	void ChangeView(bool randomColor = false);
}
