/*
 * At Start, places the object on the chosen screen edges. Half the screen width and height are
 * converted with TouchObject.screenToWorldX, and each selected axis is set to plus or minus that
 * value. NONE leaves an axis unchanged.
 */
using UnityEngine;

public class ObjectOnSide : ObjBase {

	private float DX = 0;
	private float DY = 0;
	public enum AlignX{NONE, LEFT, RIGHT};
	public enum AlignY{NONE, BOTTOM, TOP};

	public AlignX alignX = AlignX.NONE;
	public AlignY alignY = AlignY.NONE;

	private float screen2World(float xy){
		return TouchObject.screenToWorldX(xy);
	}

	// Use this for initialization
	void Start(){
		float x = screen2World(Screen.width/2f);
		float y = screen2World(Screen.height/2f);
		if(x!=DX || y!=DY){ 
			DX = x;
			DY = y;
            
			Redraw();
		}
	}
	
	void Redraw(){
		Vector3 pos = transform.localPosition;
		switch(alignX){
			case AlignX.LEFT:pos.x = -DX;break;
            case AlignX.RIGHT:pos.x = DX;break;
        }
        switch(alignY){
			case AlignY.BOTTOM:pos.y = -DY;break;
            case AlignY.TOP:pos.y = DY;break;
        }
        transform.localPosition = pos;
    }
}
