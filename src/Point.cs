/*
 * Grid cell with row r and column c plus A* cost g and heuristic h. CompareTo orders cells by g +
 * h ascending for List.Sort, and Distance is Euclidean.
 */
using UnityEngine;

public class Point : System.IComparable{    
    public int r;
    public int c;    
    public int h;
    public int g;
    public Point(int r, int c){
        this.r = r;
        this.c = c;        
    }
    public int CompareTo(object obj){
        Point p = obj as Point;
        return (h + g) - (p.h + p.g);
    }
    public static float Distance(Point a, Point b){
        return Mathf.Sqrt((b.r - a.r)*(b.r - a.r) + (b.c - a.c)*(b.c - a.c));
    }
    public override string ToString(){
        return "(r:" + r + ",c:" + c + ")";
    }
}
