/*
 * Finds paths over a refined grid built from an integer field, where nonzero cells block movement
 * and each field cell becomes a scale by scale block. FindPath resets per-search state in init,
 * then runs A* with per-cell weights until a cell within the radius of the finish is expanded. It
 * then walks parent links back from the lowest-scoring reached cell in that radius. The path is
 * thinned so diagonal steps replace corner pairs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PathFinder{
    /// <summary>
    /// Refined grid: 0 is walkable and any other value blocks movement.
    /// </summary>
    public int[][] map;
    /// <summary>
    /// Per-cell score used to pick the best end cell; during A* it receives g + h whenever a cell
    /// is marked or visited.
    /// </summary>
    float[][] d;
    int[][] w;
    bool[][] visited;
    Point bestPoint;
    Point[][] path;
    Point[][] pts;
    int rows;
    int cols;
    Point s;
    Point f;
    public bool inited = false;
    float t0, t1, t2, t3;
    /// <summary>
    /// Static, so every new PathFinder overwrites it with its own rows * cols. It is the value that
    /// fills free cells before a search.
    /// </summary>
    public static int MAX = 10000;
    
    float radius = 1;
    int counter;
    public bool firstInit = true;
    int scale = 2;
    
    /// <summary>
    /// rows and cols are the field size refined by sizeScale, the scale that field lookups use.
    /// </summary>
    public PathFinder(int sizeR, int sizeC, int[,] field, int sizeScale){
        rows = sizeR*sizeScale;
        cols = sizeC*sizeScale;
        MAX = rows*cols;
        scale = sizeScale;
        bestPoint = new Point(-1, -1);
        d = new float[rows][];                                    
        map = new int[rows*scale][];
        visited = new bool[rows][];
        path = new Point[rows][];
        pts = new Point[rows][];
        for(int i = 0; i < rows; i++){
            d[i] = new float[cols];                                    
            map[i] = new int[cols];
            visited[i] = new bool[cols];
            path[i] = new Point[cols];
            pts[i] = new Point[cols];
        }
        for(int i = 0; i < rows; i++)
            for(int j = 0; j < cols; j++){
                // Each refined cell copies its field cell, e.g. with scale 2 cells (4,5) and (5,4)
                // both read field[2,2].
                map[i][j] = field[i/scale, j/scale];
                pts[i][j] = new Point(i, j);
            }        
    }
    public void RefreshField(int[,] field){
        for(int i = 0; i < rows; i++){
            for(int j = 0; j < cols; j++){
                map[i][j] = field[i/scale, j/scale];
            }
        }
                
    }
    /// <summary>
    /// Follows parent links from the finish back to the start. An unreached finish gives an empty
    /// list, as does a finish equal to the start, whose parent is never set.
    /// </summary>
    List<Point> GetBestPath(Point finish){
        int r = finish.r;
        int c = finish.c;
        List<Point> res = new List<Point>();
        if(r < 0 || c < 0 || path[r][c].r < 0) return res;
        res.Add(finish);
        while(r != s.r || c != s.c){
            Point t = path[r][c];
            res.Insert(0, t);
            r = t.r;
            c = t.c;
        }
        // Drops a middle point when its neighbours lie under 1.5 apart, e.g. (0,0),(0,1),(1,1)
        // becomes (0,0),(1,1) because that gap is 1.41.
        int i = 1;
        while(i < res.Count - 1){
            if(Point.Distance(res[i-1], res[i+1]) < 1.5f)
                res.RemoveAt(i);
            else
                i++;
        }
        return res;
    }
    
    /// <summary>
    /// weights is indexed [row][col] on the refined grid and gives the cost of entering each cell.
    /// The radius arrives in field units and is scaled here.
    /// </summary>
    public List<Point> FindPath(Point start, Point finish, float radius, int[][] weights){
        w = weights;
        init(start, finish, radius*scale);
        StartAStar();
        return GetBestPath(bestPoint);
    }
    void ShowPath(){
        int r = BattleManager.FIELD_SIZE.r*BattleManager.FIELD_SCALE;
        int c = BattleManager.FIELD_SIZE.c*BattleManager.FIELD_SCALE;
        string res = "WEIGHTS \n";
        for(int i = 0; i < r; i++){
            for(int j = 0; j < c; j++){
                res += " " + d[i][j];
            }                
            res += "\n";
        }
        Debug.Log(res);
    }
    /// <summary>
    /// Must run before each search. h becomes the Manhattan distance to the finish, parents become
    /// (-1,-1) and nothing is visited. Free cells start at MAX and blocked cells at -MAX.
    /// </summary>
    void init(Point start, Point finish, float radius){
        s = start;
        f = finish;
        bestPoint.r = -1;
        bestPoint.c = -1;
        this.radius = radius;
        for(int i = 0; i < rows; i++){
            for(int j = 0; j < cols; j++){
                pts[i][j].h = Mathf.Abs(i - f.r) + Mathf.Abs(j - f.c);
                path[i][j] = new Point(-1, -1);
                visited[i][j] = false;                
                if(map[i][j] == 0){
                    pts[i][j].g = MAX;
                    d[i][j] = MAX;
                }
                else{
                    pts[i][j].g = -MAX;
                    d[i][j] = -MAX;
                }
                
            }
        }
        inited = true;
    }
    
    void StartAStar(){        
        List<Point> open = new List<Point>();        
        pts[s.r][s.c].g = 0;
        markPoint(s.r, s.c, s.h);
        open.Add(pts[s.r][s.c]);
        while(open.Count > 0){
            // The open list is re-sorted by g + h on every step, so the cheapest estimate is
            // expanded first.
            open.Sort();
            Point p = open[0];open.RemoveAt(0);            
            int r = p.r;
            int c = p.c;           
            visitPoint(r, c, p.g + p.h);
            List<Point> next = new List<Point>();
            if(r > 0 && map[r-1][c] == 0 && !visited[r-1][c])
                next.Add(pts[p.r-1][p.c]);
            if(r < rows - 1 && map[r+1][c] == 0 && !visited[r+1][c])
                next.Add(pts[r+1][c]);
            if(c > 0 && map[r][c-1] == 0 && !visited[r][c-1])
                next.Add(pts[r][c-1]);
            if(c < cols - 1 && map[r][c+1] == 0 && !visited[r][c+1])
                next.Add(pts[r][c+1]);        
            
            for(int i = 0; i < next.Count; i++){
                Point t = next[i];
                // pts holds one instance per cell, so Contains finds it by reference. A newly seen
                // cell takes p as parent; an already open one is re-parented only when p offers a
                // lower g.
                if(!open.Contains(t)){
                    open.Add(t);
                    path[t.r][t.c] = p;                    
                    t.g = p.g + w[t.r][t.c];
                    markPoint(t.r, t.c, t.h + p.g + w[t.r][t.c]);
                }else if(t.g > p.g + w[t.r][t.c]){
                    t.g = p.g + w[t.r][t.c];                
                    path[t.r][t.c] = p;
                    markPoint(t.r, t.c, t.h + p.g + w[t.r][t.c]);
                }        
            }            
            // Stops at the first expanded cell within the radius. If the open list empties first,
            // bestPoint keeps the lowest-scoring in-range cell reached, or stays (-1,-1).
            if(checkPoint(p))
                break;
        }
    }
    /// <summary>
    /// Label-correcting search from the start: a cell is re-queued whenever a cheaper weighted cost
    /// reaches it, so d ends as the lowest cost to each reachable cell.
    /// </summary>
    void StartWave(){       
        markPoint(f.r, f.c, MAX);        
        Queue<Point> queue = new Queue<Point>();        
        queue.Enqueue(s);
        markPoint(s.r, s.c, 0);
        while(queue.Count > 0){
            Point p = queue.Dequeue();
            int r = p.r;
            int c = p.c;
            
            visitPoint(r, c, d[r][c]);
            if(r > 0 && map[r-1][c] == 0 && d[r-1][c] > d[r][c] + w[r-1][c]){
                queue.Enqueue(new Point(r-1, c));
                path[r-1][c] = p;
                markPoint(r-1, c, d[r][c] + w[r-1][c]);
            }
            if(r < rows-1 && map[r+1][c] == 0 && d[r+1][c] > d[r][c] + w[r+1][c]){
                queue.Enqueue(new Point(r+1, c));
                path[r+1][c] = p;
                markPoint(r+1, c, d[r][c] + w[r+1][c]);
            }        
            if(c > 0 && map[r][c-1] == 0 && d[r][c-1] > d[r][c] + w[r][c-1]){
                queue.Enqueue(new Point(r, c-1));
                path[r][c-1] = p;
                markPoint(r, c-1, d[r][c] + w[r][c-1]);
            }
            if(c < cols-1 && map[r][c+1] == 0 && d[r][c+1] > d[r][c] + w[r][c+1]){
                queue.Enqueue(new Point(r, c+1));
                path[r][c+1] = p;
                markPoint(r, c+1, d[r][c] + w[r][c+1]);
            }
        }
    }
    void markPoint(int r, int c, float v){
        d[r][c] = v;
        checkRange(r, c);
    }
    void visitPoint(int r, int c, float v){
        visited[r][c] = true;
        d[r][c] = v;
        checkRange(r, c);
    }
    
    bool checkPoint(Point p){        
        return (Point.Distance(f, p) <= radius);
    }
    
    Point rangePoint = new Point(0, 0);
    void checkRange(int r, int c){
        rangePoint.r = r;
        rangePoint.c = c;                
        float dist = Point.Distance(f, rangePoint);        
        if(dist <= radius){
            // A later in-range cell replaces the current best only with a strictly smaller d.
            if(bestPoint.r < 0 || bestPoint.c < 0 || d[r][c] < d[bestPoint.r][bestPoint.c]){
                bestPoint.r = rangePoint.r;
                bestPoint.c = rangePoint.c;                
            }
        }
    }
    /// <summary>
    /// x maps to column and y to row, e.g. scale 2 turns (3.3, 1.2) into row 2, column 7.
    /// PointToVector2 maps that back to (3.5, 1).
    /// </summary>
    public Point Vector2ToPoint(Vector2 vec){        
        return new Point(Mathf.RoundToInt(vec.y * scale), Mathf.RoundToInt(vec.x * scale));
    }
    public Vector2 PointToVector2(Point p){        
        return new Vector2((0f + p.c)/(0f + scale), (0f + p.r)/(0f + scale));
    }
}
