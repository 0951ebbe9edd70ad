/*
 * Holds a sprite index with integer x and y; ToSeparator joins index, x and y with the given
 * separator, e.g. "2.100.50" with ".".
 */
using UnityEngine;

public struct Vector2i {
	int X;
	int Y;
	int INDEX;

	public Vector2i(int index,int x, int y) {
		this.X=x;
		this.Y=y;
		this.INDEX=index;
	}

	
	int x {
		get {
			return X;
		}
		set {
			X=value;
		}
	}
	
	int y {
		get {
			return Y;
		}
		set {
			Y=value;
		}
	}
	
	int index {
		get {
			return INDEX;
		}
		set {
			INDEX=value;
		}
	}	
	
	public override string ToString() {
		return INDEX+","+X+","+Y; 
	}
	
	public string ToSeparator(string sep) {
		return INDEX+sep+X+sep+Y;
	}


}
