/*
 * Keeps the object's Y at DH above the world point for the banner height measured from screen
 * centre, recomputing only when banner height or camera size changes; the -1 starting values force
 * the first placement.
 */
using UnityEngine;

public class ObjectUpperBanner : ObjBase {
    const float DH = 20f;
    float bannerH = -1;
    float cameraSize = -1;

	void Start () {
        Update();
	}

    void correctPlace(float h, float size) {
        Vector3 p = transform.position;
        p.y = TouchObject.screenToWorldY(h - Screen.height / 2f) + DH;
        transform.position = p;
        bannerH = h;
        cameraSize = size;
    }

    void Update()
    {
        float bh = BANNER.getSize().y;
        float cs = Camera.main.orthographicSize;
        if (bh != bannerH || cs != cameraSize) {
            correctPlace(bh, cs);
        }
    }
}
