// Stand-in for NGUI's drawn elements: UIWidget (colour), UILabel (text), UISprite/UISlicedSprite (atlas and sprite name), UIAtlas and UITexture (picture).
using System.Collections.Generic;
using UnityEngine;

// Nothing is drawn: a widget holds what the game sets on it and answers it back.
public class UIWidget : MonoBehaviour {
	[SerializeField] Color mColor = Color.white;

	public Color color { get { return mColor; } set { mColor = value; } }
	public float alpha { get { return mColor.a; } set { mColor.a = value; } }

	// NGUI rebuilds the widget's geometry on the next frame; here there is nothing to rebuild.
	public virtual void MarkAsChanged () {}
}

public class UILabel : UIWidget {
	[SerializeField] string mText = "";

	// Like NGUI, a null text is ignored.
	public string text { get { return mText; } set { if (value != null) mText = value; } }
}

// The sprite sheet a sprite's name is looked up in.
public class UIAtlas : MonoBehaviour {
	[System.Serializable]
	public class Sprite {
		public string name = "Unity Bug";
		public Rect outer = new Rect(0f, 0f, 1f, 1f);
	}

	public List<Sprite> spriteList = new List<Sprite>();

	// The sprite of that name, or null when the atlas has none.
	public Sprite GetSprite (string name) {
		if (string.IsNullOrEmpty(name)) return null;
		foreach (Sprite s in spriteList) if (s != null && s.name == name) return s;
		return null;
	}
}

public class UISprite : UIWidget {
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName = "";
	UIAtlas.Sprite mSprite;

	public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; mSprite = null; } }
	public string spriteName {
		get { return mSpriteName; }
		set { if (value != mSpriteName) { mSpriteName = value; mSprite = null; } }
	}
	// The atlas entry drawn; setting it also sets spriteName.
	public UIAtlas.Sprite sprite {
		get {
			if (mSprite == null && mAtlas != null) mSprite = mAtlas.GetSprite(mSpriteName);
			return mSprite;
		}
		set { mSprite = value; mSpriteName = value != null ? value.name : ""; }
	}
}

public class UISlicedSprite : UISprite {}

public class UITexture : UIWidget {
	[SerializeField] Texture mTexture;

	// The picture shown.
	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}
