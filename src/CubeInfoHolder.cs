/*
 * Holds the editable terrain data for one grid cube, plus links to its four neighbours: a state
 * value (0 or 1 in the painting code), a height from 0 to 3, path and sand data kept in MakeGrid,
 * and corner and waterfall flags. OnMouseDown looks at the pressed tile and stores a click mode in
 * the static InfoHolder. OnMouseOver then applies that mode, by InfoHolder's current tool state,
 * to each cube the cursor crosses while the button is held. An applied edit writes MakeGrid's
 * paint map or path data, then CalculateMesh or CalculatePath redraws this cube and its
 * neighbours, and WaterfallHeightHelper rechecks state 1 tiles after a height change. The changed
 * flag limits each cube to one edit until ChangeTick clears it, and SetValues must run first
 * because most neighbour checks dereference the links without null tests.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CubeInfoHolder : MonoBehaviour
{
    private int mode = 1;
    /// <summary>
    /// Neighbour objects in left, up, right, down order; indices 0 to 3 in GetCube, GetCubeInfo and
    /// ReturnCubeInfo follow the same order.
    /// </summary>
    GameObject leftcube;
    GameObject upcube;
    GameObject rightcube;
    GameObject downcube;
    /// <summary>
    /// Cached components of the neighbours, set in SetValues only for non-null objects. Only
    /// GetLeftState and its three siblings test these for null, so the height, corner and waterfall
    /// checks need all four neighbours, and the diagonal cells reached through them, to exist.
    /// </summary>
    CubeInfoHolder leftcubeinfo;
    CubeInfoHolder upcubeinfo;
    CubeInfoHolder rightcubeinfo;
    CubeInfoHolder downcubeinfo;
    /// <summary>
    /// CheckForCorner also counts a neighbour in state 2 as a filled side, while CalculateMesh
    /// joins only to neighbours in state 1.
    /// </summary>
    int state; // 0 is ground 1 is wall
    int pathstate; //0 is not path 1 is path;
    int cliffstate; //0 is not cliff! 1 is 1 height, etc
    /// <summary>
    /// Raised and lowered one level per edit between 0 and 3, and each level moves the cube 1.5
    /// units on y.
    /// </summary>
    int height; // 0 for ground, 1 for first cliff or second cliff
    MeshFilter mesh;   
    Renderer rend;
    Sides currentstate;    
    /// <summary>
    /// Set once an edit has been applied, so a held button does not re-apply it every frame while
    /// the cursor rests here; only ChangeTick sets it back to false.
    /// </summary>
    bool changed;    
    bool click;
    /// <summary>
    /// Makes CalculateMesh draw cube mesh 7 instead of mesh 3 for an L-shaped state 1 tile.
    /// CalculateMesh clears it for ground tiles, straight runs and tiles with one, three or four
    /// joined sides.
    /// </summary>
    bool corner;
    /// <summary>
    /// Holds the 0 to 4 codes that CheckForPathCorner returns. CalculatePath resets it to 0 when a
    /// joined side contradicts the chosen corner, and otherwise writes it into the blue channel of
    /// the path texture.
    /// </summary>
    int pathcorner;
    /// <summary>
    /// Set on a raised tile with exactly two adjacent neighbours at least as high, chosen by the
    /// user in OnMouseDown; SetCliffCurves then draws mesh 8 rotated toward those two neighbours.
    /// </summary>
    bool cliffcorner;
    bool makingcliffcorner;
    /// <summary>
    /// Child object carrying the waterfall mesh, present only while waterfallstate is 1 to 4 on a
    /// state 1 tile.
    /// </summary>
    GameObject waterfall;
    MakeGrid mg;
    bool path;
    BoxCollider bc;
    /// <summary>
    /// Kept because rotating the parent in CalculateMesh also turns the child; reassigning this
    /// world rotation at the end of CalculateMesh puts the waterfall back.
    /// </summary>
    Quaternion waterfallrotation;
    /// <summary>
    /// CheckWaterfallPlacement gives 1 when the left neighbour is lower, 2 for up, 3 for right and
    /// 4 for down, and CalculateMesh treats the matching side as joined so the mesh opens toward
    /// the drop.
    /// </summary>
    int waterfallstate; //0 no waterfall 1,2,3,4 for direction
    /// <summary>
    /// Bit values let the four neighbour tests OR into one mask, so a pair such as left and up is
    /// tested with two &amp; checks.
    /// </summary>
    enum Sides {left = 1, up = 2, right = 4, down = 8};
    /// <summary>
    /// Eight-neighbour mask built by CalculatePath and passed to mg.GetDict to pick a path tile
    /// shape.
    /// </summary>
    enum SidesExtended {nw = 1, n = 2, ne = 4, w = 8, e = 16, sw = 32, s = 64, se = 128, corner = 256};
    // Start is called before the first frame update
    void Start()
    {
        // Caches the components; CalculateMesh fetches mesh and rend itself if it runs before
        // Start, but bc is only set here.
        mesh = GetComponent<MeshFilter>();
        rend = GetComponent<Renderer>();
        bc = GetComponent<BoxCollider>();
    }
    /// <summary>
    /// Re-arms this cube for another edit. In InfoHolder state 2 it also resets the collider centre
    /// that a height change shifted one unit back or forward.
    /// </summary>
    public void ChangeTick() 
    {
        changed = false;
        if (InfoHolder.GetState() == 2)
        {
            bc.center = Vector3.zero;
        }
    }
    public int GetHeight()
    {
        return height;
    }
    public void SetHeight(int h)
    {
        height = h;
    }
    public int GetPathState()
    {
        return pathstate;
    }
    public void SetPathState(int h)
    {
        pathstate = h;
    }
    public bool GetCorner()
    {
        return corner;
    }
    public void SetCorner(bool c)
    {
        corner = c;
    }
    public bool GetCliffCorner()
    {
        return cliffcorner;
    }
    public void SetCliffCorner(bool c)
    {
        cliffcorner = c;
    }
    public int GetPathCorner()
    {
        return pathcorner;
    }
    public void SetPathCorner(int c)
    {
        pathcorner = c;
    }
    /// <summary>
    /// Stores the neighbours, the starting state and the MakeGrid instance; a null neighbour object
    /// leaves its cached info field null.
    /// </summary>
    public void SetValues(GameObject lc, GameObject uc, GameObject rc, GameObject dc, int st, MakeGrid m)
    {
        leftcube = lc;
        upcube = uc;
        rightcube = rc;
        downcube = dc;
        if (leftcube != null)
        {
            leftcubeinfo = lc.GetComponent<CubeInfoHolder>();
        }
        if (upcube != null)
        {
            upcubeinfo = uc.GetComponent<CubeInfoHolder>();
        }
        if (rightcube != null)
        {
            rightcubeinfo = rc.GetComponent<CubeInfoHolder>();
        }
        if (downcube != null)
        {
            downcubeinfo = dc.GetComponent<CubeInfoHolder>();
        }
        state = st;
        mg = m;
    }

    /// <summary>
    /// Index 0 left, 1 up, 2 right, 3 down; any other value, including negative ones, returns null.
    /// </summary>
    public GameObject GetCube(int i)
    {
        switch(i)
        {
            case 0:
                return leftcube;
            case 1:
                return upcube;
            case 2:
                return rightcube;
            case 3:
                return downcube;
            default:
                return null;
        }
    }
    /// <summary>
    /// Same index order as GetCube, but returns the cached components, which WaterfallHeightHelper
    /// and WaterfallHelperCheckLegal walk in loops of 0 to 3.
    /// </summary>
    public CubeInfoHolder GetCubeInfo(int i)
    {
        switch(i)
        {
            case 0:
                return leftcubeinfo;
            case 1:
                return upcubeinfo;
            case 2:
                return rightcubeinfo;
            case 3:
                return downcubeinfo;
            default:
                return null;
        }
    }

    public int GetState()
    {
        return state;
    }
    public void SetState(int st)
    {
        state = st;
    }
    /// <summary>
    /// Decides whether this tile may be state 1 at its height. A ground-level tile returns 0 at
    /// once without reading neighbours. A raised tile is valid with a waterfall only when exactly
    /// one side drops and the cells around the other sides do not, and valid without one when
    /// nothing around it is lower.
    /// </summary>
    int CheckWaterfallPlacement() //return -1 not valid, 0 valid no waterfall, 1,2,3,4 valid waterfall direction
    {
        if (height == 0)
        {
            return 0;
        }
        else
        {
            // Each value is 1 when that neighbour is at least as high as this cube and 0 when
            // lower. Example at height 2: a left neighbour at 1 gives 1-2+1 = 0, and an up
            // neighbour at 3 gives 3-2+1 = 2, clamped to 1.
            int l = Mathf.Clamp(leftcubeinfo.GetHeight() - height + 1, 0, 1);
            int l2 = Mathf.Clamp(leftcubeinfo.upcubeinfo.GetHeight() - height + 1, 0, 1);
            int u = Mathf.Clamp(upcubeinfo.GetHeight() - height + 1, 0, 1);
            int u2 = Mathf.Clamp(rightcubeinfo.upcubeinfo.GetHeight() - height + 1, 0, 1);
            int r = Mathf.Clamp(rightcubeinfo.GetHeight() - height + 1, 0, 1);
            int r2 = Mathf.Clamp(rightcubeinfo.downcubeinfo.GetHeight() - height + 1, 0, 1);
            int d = Mathf.Clamp(downcubeinfo.GetHeight() - height + 1, 0, 1);
            int d2 = Mathf.Clamp(leftcubeinfo.downcubeinfo.GetHeight() - height + 1, 0, 1);
            // Four drop cases are tested in turn: left lower returns 1, down lower returns 4,
            // right lower returns 3 and up lower returns 2. Each one also needs the four-neighbour
            // side cells and the two diagonals away from the drop to be level or higher. Example
            // at height 1: left at 0 with everything else at 1 matches here.
            if (u * u2 * r * d * r2 == 1 && l == 0)
            {
                // The neighbour opposite the drop may not itself carry a waterfall unless it
                // stands at least one level higher; otherwise the placement is rejected with -1.
                if (rightcubeinfo.waterfallstate == 0 || rightcubeinfo.GetHeight() - height >= 1)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            } 
            else if (l * l2 * u * u2 * r == 1 && d == 0)
            {
                if (upcubeinfo.waterfallstate == 0 || upcubeinfo.GetHeight() - height >= 1)
                {
                    return 4;
                }
                else
                {
                    return -1;
                }
            } 
            else if (u * l2 * l * d * d2 == 1 && r == 0)
            {
                if (leftcubeinfo.waterfallstate == 0 || leftcubeinfo.GetHeight() - height >= 1)
                {
                    return 3;                
                }
                else
                {
                    return -1;
                }
            } 
            else if (l * d2 * d * r2 * r == 1 && u == 0)
            {
                if (downcubeinfo.waterfallstate == 0 || downcubeinfo.GetHeight() - height >= 1)
                {
                    return 2;
                }
                else
                {
                    return -1;
                }
            }
            else if (l * l2 * u * u2 * r * r2 * d * d2 == 1)
            {
                // All eight surrounding cells are level or higher, so the tile is valid with no
                // waterfall.
                return 0;
            }
            else
            {
                // Two or more lower sides, or a lower cell on the far side of the drop, make the
                // placement invalid.
                return -1;
            }
        }
    }
    /// <summary>
    /// True only when exactly two of the four neighbours are in state 1 or 2 and they meet at a
    /// right angle. Example: left and up filled returns true; left and right filled returns false;
    /// three filled sides return false.
    /// </summary>
    bool CheckForCorner()
    {
        
        Sides s = 0;
        int st = 0;
        if (leftcubeinfo.GetState() == 1 || leftcubeinfo.GetState() == 2)
        {
            s |= Sides.left;
            st++;
        }
        if (upcubeinfo.GetState() == 1 || upcubeinfo.GetState() == 2)
        {
            s |= Sides.up;
            st++;
        }
        if (rightcubeinfo.GetState() == 1 || rightcubeinfo.GetState() == 2)
        {
            s |= Sides.right;
            st++;
        }
        if (downcubeinfo.GetState() == 1 || downcubeinfo.GetState() == 2)
        {
            s |= Sides.down;
            st++;
        }
        if (st == 2)
        {
            if (((s & Sides.left) != 0 && (s & Sides.right) != 0) || ((s & Sides.up) != 0 && (s & Sides.down) != 0))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Same two-adjacent-sides rule as CheckForCorner, but a side counts when that neighbour's
    /// height is at least this cube's height; a tile at height 0 never qualifies.
    /// </summary>
    bool CheckForCliffCorner()
    {
        Sides s = 0;
        int st = 0;
        if (height == 0)
        {
            return false;
        }
        else
        {
            if (leftcubeinfo.GetHeight() >= height)
            {
                s |= Sides.left;
                st++;
            }
            if (upcubeinfo.GetHeight() >= height)
            {
                s |= Sides.up;
                st++;
            }
            if (rightcubeinfo.GetHeight() >= height)
            {
                s |= Sides.right;
                st++;
            }
            if (downcubeinfo.GetHeight() >= height)
            {
                s |= Sides.down;
                st++;
            }
            if (st == 2)
            {
                if (((s & Sides.left) != 0 && (s & Sides.right) != 0) || ((s & Sides.up) != 0 && (s & Sides.down) != 0))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }        
        }
        return false;
    }
    /// <summary>
    /// Uses the cube's world x and z, truncated to int, as map coordinates. A side counts when
    /// MakeGrid has a nonzero path state there and the same actual path type as this cell. Two
    /// adjacent sides give a code; example: up and right matching returns 2.
    /// </summary>
    int CheckForPathCorner() //0 no corner, 1 left up, 2 up right, 3 left down, 4 right down
    {
        Sides s = 0;
        int st = 0;
        int x = (int)transform.position.x;
        int z = (int)transform.position.z;
        int s1 = mg.GetPathTypeActual(x, z); //center
        int s2 = mg.GetPathState(x, z + 1); //up
        int s3 = mg.GetPathState(x + 1, z); // right
        int s4 = mg.GetPathState(x, z - 1); // down
        int s5 = mg.GetPathState(x - 1, z); // left
        int s6 = mg.GetPathTypeActual(x, z + 1); //up
        int s7 = mg.GetPathTypeActual(x + 1, z); // right
        int s8 = mg.GetPathTypeActual(x, z - 1); // down
        int s9 = mg.GetPathTypeActual(x - 1, z); // left
        if (mg.GetPathState(x, z + 1) != 0 && mg.GetPathTypeActual(x, z + 1) == s1)
        {
            s |= Sides.up;
            st++;
        }
        if (mg.GetPathState(x + 1, z) != 0 && mg.GetPathTypeActual(x + 1, z) == s1)
        {
            s |= Sides.right;
            st++;
        }
        if (mg.GetPathState(x, z - 1) != 0 && mg.GetPathTypeActual(x, z - 1) == s1)
        {
            s |= Sides.down;
            st++;
        }
        if (mg.GetPathState(x - 1, z) != 0 && mg.GetPathTypeActual(x - 1, z) == s1)
        {
            s |= Sides.left;
            st++;
        }
        // Opposite pairs such as left and right form a straight run and give 0, as do one, three
        // or four matching sides.
        if (st == 2)
        {
            if (((s & Sides.left) != 0 && (s & Sides.right) != 0) || ((s & Sides.up) != 0 && (s & Sides.down) != 0))
            {
                return 0;
            }
            else if ((s & Sides.left) != 0 && (s & Sides.up) != 0)
            {
                return 1;
            }
            else if ((s & Sides.right) != 0 && (s & Sides.up) != 0)
            {
                return 2;
            }
            else if ((s & Sides.left) != 0 && (s & Sides.down) != 0)
            {
                return 3;
            }
            else if ((s & Sides.right) != 0 && (s & Sides.down) != 0)
            {
                return 4;
            }
        }        
        return 0;
    }
    /// <summary>
    /// Only clears the child when given 0. A nonzero value just records the direction, and the
    /// waterfall object is built later by CalculateMesh(5) or OnMouseOver.
    /// </summary>
    public void SetWaterfallState(int i)
    {
        waterfallstate = i;
        if (i == 0 && waterfall != null)
        {
            Destroy(waterfall);
            waterfallstate = 0;
        }
    }
    /// <summary>
    /// True when all eight surrounding cells have height at least i; the diagonals are reached
    /// through two links, for example left then up for north-west. OnMouseOver raises a tile from i
    /// to i+1 only after this passes, so raising from 1 to 2 needs every surrounding cell already
    /// at 1 or more.
    /// </summary>
    bool CheckHeight(int i) 
    {
        if (leftcubeinfo.height >= i && upcubeinfo.height >= i && rightcubeinfo.height >= i && downcubeinfo.height >= i &&
            leftcubeinfo.upcubeinfo.height >= i && upcubeinfo.rightcubeinfo.height >= i && rightcubeinfo.downcubeinfo.height >= i && downcubeinfo.leftcubeinfo.height >= i)
        {
            return true;
        }
        else return false;
    }
    /// <summary>
    /// True when no surrounding cell is higher than i. OnMouseOver lowers a tile from i to i-1 only
    /// after this passes, so a level-2 tile cannot drop to 1 while any neighbour or diagonal stands
    /// at 3.
    /// </summary>
    bool CheckHeightAbove(int i) 
    {
        if (leftcubeinfo.height <= i && upcubeinfo.height <= i && rightcubeinfo.height <= i && downcubeinfo.height <= i &&
            leftcubeinfo.upcubeinfo.height <= i && upcubeinfo.rightcubeinfo.height <= i && rightcubeinfo.downcubeinfo.height <= i && downcubeinfo.leftcubeinfo.height <= i)
        {
            return true;
        }
        else return false;
    }
    /// <summary>
    /// Called after this cube's height changes, because the change can make waterfalls here or next
    /// door invalid or point them another way.
    /// </summary>
    public void WaterfallHeightHelper()
    {
        if (state == 1) //if its a waterfall
        {
            if (waterfall != null)
            {
                Destroy(waterfall);
                waterfallstate = 0;
            }
            // A state 1 tile whose placement is now invalid turns to state 0 before the neighbours
            // redraw, so they no longer treat this side as joined.
            if (CheckWaterfallPlacement() == -1)
            {
                state = 0;
            }
            // Each non-ground neighbour redraws with 5, which recomputes its waterfall if it is
            // state 1, and then rechecks the state 1 tiles around it.
            for (int i = 0; i < 4; ++i)
            {
                if (GetCubeInfo(i).state != 0)
                {
                    GetCubeInfo(i).CalculateMesh(5);
                    GetCubeInfo(i).WaterfallHelperCheckLegal(i + 2);
                }
            }
            // Redrawn last, after the neighbours have settled, so its own mesh and waterfall use
            // their final states.
            CalculateMesh(5);
        }
        else
        {
            for (int i = 0; i < 4; ++i)
            {
                if (GetCubeInfo(i).state != 0)
                {
                    GetCubeInfo(i).CalculateMesh(5);
                    GetCubeInfo(i).WaterfallHelperCheckLegal(i + 2);
                }
            }
        }
    }
    /// <summary>
    /// Revalidates every state 1 neighbour of this cube and demotes those whose placement has
    /// become invalid.
    /// </summary>
    void WaterfallHelperCheckLegal(int pos)
    {
        // Adding 100 puts pos outside 0 to 3, so the pos != i test below passes for every i and
        // all four neighbours are checked.
        pos += 100;
        for (int i = 0; i < 4; ++i)
        {
            if (pos != i)
            {
                if (GetCubeInfo(i).state == 1) //If waterfall
                {
                    int placement = GetCubeInfo(i).CheckWaterfallPlacement();
                    // A demoted neighbour loses its waterfall, becomes state 0 and is redrawn,
                    // which can break placements further out.
                    if (placement == -1)  //not legal waterfall means changes colors and makes it a wall
                    {
                        if (GetCubeInfo(i).waterfall != null)
                        {
                            Destroy(GetCubeInfo(i).waterfall);
                            GetCubeInfo(i).waterfallstate = 0;
                        }
                        GetCubeInfo(i).state = 0;
                        GetCubeInfo(i).CalculateMesh(0);
                        // These recursive calls run from this cube's four neighbours and happen
                        // only when a state 1 tile has just been demoted, so the cascade stops
                        // once no further tile turns invalid.
                        GetCubeInfo(0).WaterfallHelperCheckLegal(2);
                        GetCubeInfo(1).WaterfallHelperCheckLegal(3);
                        GetCubeInfo(2).WaterfallHelperCheckLegal(0);
                        GetCubeInfo(3).WaterfallHelperCheckLegal(1);
                    }
                    else if (placement == 0) // legal to be probably changing from humerous waterfall so refresh it !
                    {
                        // Valid with no drop: any old waterfall child is removed before the
                        // redraw.
                        if (GetCubeInfo(i).waterfall != null)
                        {
                            Destroy(GetCubeInfo(i).waterfall);
                            GetCubeInfo(i).waterfallstate = 0;
                        }
                        GetCubeInfo(i).CalculateMesh(0);
                    }
                    else GetCubeInfo(i).CalculateMesh(0); //just refresh the mesh for different color on waterfall
                }
            }
        }
    }
    /// <summary>
    /// Runs once per press and sets InfoHolder's click mode from the tile under the cursor, which
    /// OnMouseOver then applies to every cube the drag crosses. A drag that starts on an empty tile
    /// adds, and one that starts on a filled tile removes.
    /// </summary>
    void OnMouseDown()
    {      
        // Presses over a UI element are ignored.
        if (!EventSystem.current.IsPointerOverGameObject())
        {
            if (InfoHolder.GetState() == 1) //checks to enable corner for the mousedown!
            {
                bool t = CheckForCorner();
                // An empty tile selects adding. An L-shaped state 1 tile that has no corner and no
                // waterfall also selects adding, and is marked as a corner so that re-applying it
                // draws mesh 7.
                if (state == 0 || (t && corner == false && state == 1 && waterfallstate == 0)) 
                {
                    InfoHolder.SetClickMode(1);
                    if (t && state == 1)
                    {
                        corner = true;
                    }
                }
                else if (state == 1)
                {
                    InfoHolder.SetClickMode(0);
                }
            }
            // Sand cells skip the cliff and path tools.
            if (!mg.GetSand((int)(transform.position.x), (int)(transform.position.z)))
            {
                if (InfoHolder.GetState() == 2)
                {
                    bool t = CheckForCliffCorner();
                    // The click mode follows the pressed tile's height: 0 gives 0 (raise to 1), 1
                    // gives 1, and 2 or 3 give 2. If the pressed tile is an unmarked cliff corner
                    // at height mode+1, it is marked instead, and OnMouseOver's curve branch
                    // matches it.
                    if (InfoHolder.GetStateState() == 0) // cliff mode! not wall mode...
                    {
                        // Example: a level-1 tile with raised neighbours on its left and up sides
                        // sets mode 0 and cliffcorner, so the same drag turns it into a curve
                        // instead of raising it.
                        if (height == 0 || (t && cliffcorner == false && height == 1))
                        {
                            InfoHolder.SetClickMode(0);
                            if (t && height == 1)
                            {
                                cliffcorner = true;
                            }
                        }
                        else if (height == 1 || (t && cliffcorner == false && height == 2))
                        {
                            // Pressing a tile that already shows a curve clears the curve and
                            // redraws, and the mode raises the next level.
                            InfoHolder.SetClickMode(1);
                            if (t && height == 2)
                            {
                                cliffcorner = true;
                            }
                            else if (cliffcorner)
                            {
                                cliffcorner = false;
                                CalculateMesh(0);
                            }
                        }
                        else if (height == 2 || (t && cliffcorner == false && height == 3))
                        {
                            InfoHolder.SetClickMode(2);
                            if (t && height == 3)
                            {
                                cliffcorner = true;
                            }
                            else if (cliffcorner) 
                            {
                                cliffcorner = false;
                                CalculateMesh(0);
                            }
                        }
                        else if (height == 3)
                        {
                            // A level-3 tile still gives mode 2, so the drag raises level-2 tiles
                            // it crosses but leaves this one unchanged.
                            InfoHolder.SetClickMode(2);
                            if (cliffcorner) 
                            {
                                cliffcorner = false;
                                CalculateMesh(0);
                            }
                        }
                    }
                    
                }
                else if (InfoHolder.GetState() == 3)
                {
                    // t is the L-corner code for this cell and s its stored path type, compared
                    // with the selected type in GetStateState.
                    int t = CheckForPathCorner();
                    int s = mg.GetPathType((int)(transform.position.x), (int)(transform.position.z));
                    // Adding is chosen for an empty cell, for a cell of another type while a type
                    // is selected, or for an unmarked L-corner of the same type, which records the
                    // corner code. Otherwise, or when selected type 0 is chosen, the mode removes.
                    if (pathstate == 0 || ((s != InfoHolder.GetStateState()) && InfoHolder.GetStateState() != 0) || (t != 0 && pathcorner == 0 && s == InfoHolder.GetStateState()))
                    {
                        InfoHolder.SetClickMode(1);
                        if (t != 0 && s == InfoHolder.GetStateState())
                        {
                            pathcorner = t;
                        }
                    }
                    else if (pathstate == 1 || InfoHolder.GetStateState() == 0)
                    {
                        InfoHolder.SetClickMode(0);
                    }
                }
            }
            // The water tool (state 8, sub-state 4) also works on sand cells: pressing plain
            // ground selects adding sand and pressing sand selects removing it.
            if (!EventSystem.current.IsPointerOverGameObject() && InfoHolder.GetState() == 8 && InfoHolder.GetStateState() == 4)
            {
                if (!mg.GetSand((int)(transform.position.x), (int)(transform.position.z)))
                {
                    InfoHolder.SetClickMode(1);
                }
                else
                {
                    InfoHolder.SetClickMode(0);
                }
            }
        }
    }
    void OnMouseOver() 
    {
        
        if (!EventSystem.current.IsPointerOverGameObject())
        {
            // Tool choice follows a fixed order: a state 1 tile selects the state 1 tool, a path
            // selects the path tool and its type, a non-path tile while already in path mode
            // selects type 0, and a sand cell selects the water tool.
            if (Input.GetMouseButtonUp(2) || Input.GetKeyUp(KeyCode.I))
            {
                if (state == 1)
                {       
                    InfoHolder.SetState(1);
                    ControlManager.current.StateChange();
                }
                else if (pathstate == 1)
                {       
                    InfoHolder.SetState(3);
                    InfoHolder.SetStateState(mg.GetPathType((int)(transform.position.x), (int)(transform.position.z)));
                    ControlManager.current.StateChange();
                    ControlManager.current.StateStateChange();
                }
                else if (InfoHolder.GetState() == 3)
                {
                    InfoHolder.SetStateState(0);
                    ControlManager.current.StateStateChange();
                }
                else if (mg.GetSand((int)(transform.position.x), (int)(transform.position.z)))
                {
                    InfoHolder.SetState(8);
                    InfoHolder.SetStateState(4); //4 is water
                    ControlManager.current.StateChange();
                    ControlManager.current.StateStateChange();
                }
            }
            // Sand cells only take edits from the water tool or the state 1 tool.
            if (!mg.GetSand((int)(transform.position.x), (int)(transform.position.z)) || (InfoHolder.GetState() == 8 && InfoHolder.GetStateState() == 4 || InfoHolder.GetState() == 1))
            {
                // Lowering modes are keyed to the pressed height: 3 gives mode 3, 2 gives 4, and 1
                // or 0 give 5. Any curve on the pressed tile is cleared.
                if (Input.GetMouseButtonDown(1) || Input.GetKeyDown(KeyCode.Delete))
                {
                    if (InfoHolder.GetState() == 2 && InfoHolder.GetStateState() == 0)
                    {
                        if (height == 3)
                        {
                            InfoHolder.SetClickMode(3);
                            if (cliffcorner)
                            {
                                cliffcorner = false;
                                CalculateMesh(0);
                            }
                        }
                        else if (height == 2)
                        {
                            InfoHolder.SetClickMode(4);
                            if (cliffcorner)
                            {
                                cliffcorner = false;
                                CalculateMesh(0);
                            }
                        }
                        else if (height == 1)
                        {
                            InfoHolder.SetClickMode(5);
                            if (cliffcorner)
                            {
                                cliffcorner = false;
                                CalculateMesh(0);
                            }
                        }
                        else if (height == 0)
                        {
                            // A level-0 tile gives mode 5, which lowers level-1 tiles the drag
                            // crosses while this one stays put.
                            InfoHolder.SetClickMode(5);
                        }
                    }
                }
                // Applies on a held left click, or in cliff mode also on a held right button or
                // Delete, and only if this cube has not changed since the last ChangeTick.
                if ((((InfoHolder.GetClick()) || ((Input.GetMouseButton(1) || (Input.GetKey(KeyCode.Delete))) && InfoHolder.GetState() == 2))) && changed == false) 
                {
                    if (InfoHolder.GetState() == 1)
                    {
                        // An empty tile, or one marked as a corner by OnMouseDown, can be filled
                        // again.
                        if (state == 0 || corner)
                        {
                            
                            if (InfoHolder.GetClickMode() == 1)
                            {
                                // Placement -1 leaves the tile empty; 0 or a direction fills it.
                                waterfallstate = CheckWaterfallPlacement();
                                if (waterfallstate >= 0)
                                {
                                    state = 1;
                                    mg.PaintMap((int)(transform.position.x), (int)(transform.position.z), 0);
                                    mg.PaintMapApply();
                                    // The child is rotated a quarter turn per direction step:
                                    // waterfallstate 3 gives Euler(-90, 180, 0).
                                    if (waterfallstate != 0 && waterfall == null)
                                    {
                                        waterfall = new GameObject("waterfall");
                                        waterfall.transform.parent = gameObject.transform;
                                        waterfall.transform.localScale = Vector3.one;
                                        waterfall.transform.localPosition = Vector3.zero;
                                        waterfallrotation = Quaternion.Euler(Vector3.left * 90 + Vector3.up * 90 * (waterfallstate - 1));
                                        waterfall.transform.rotation = waterfallrotation;
                                        waterfall.AddComponent<MeshFilter>().mesh = mg.GetWaterfall(0);
                                        waterfall.AddComponent<MeshRenderer>();
                                        waterfall.GetComponent<Renderer>().material = mg.GetWaterfallMat();
                                    }
                                    else if (waterfall != null)
                                    {
                                        Destroy(waterfall);
                                        waterfallstate = 0;
                                    }                             
                                    CalculateMesh(0);
                                    // Placing a corner tile resets the corner flag on all four
                                    // neighbours, so their redraw uses the plain L mesh 3.
                                    if (corner)
                                    {
                                        leftcubeinfo.corner = false;
                                        upcubeinfo.corner = false;
                                        downcubeinfo.corner = false;
                                        rightcubeinfo.corner = false;
                                    }
                                    leftcubeinfo.CalculateMesh(1); //1,2,3,4 means its in relation to that side so if a different number up so left has to draw up , up to draw right, right to draw down, down to draw to the left
                                    upcubeinfo.CalculateMesh(2);
                                    rightcubeinfo.CalculateMesh(3);
                                    downcubeinfo.CalculateMesh(4);
                                }
                                else waterfallstate = 0;
                            }
                            
                        }
                        // Removal runs with click mode 0 on a filled tile: the waterfall goes, the
                        // paint map gets height+1, and this tile and its neighbours redraw.
                        if (state == 1 && InfoHolder.GetClickMode() == 0)
                        {
                            if (waterfall != null)
                            {
                                Destroy(waterfall);
                                waterfallstate = 0;
                            }
                            state = 0;
                            mg.PaintMap((int)(transform.position.x), (int)(transform.position.z), height + 1);
                            mg.PaintMapApply();
                            CalculateMesh(0);
                            leftcubeinfo.CalculateMesh(1); //1,2,3,4 means its in relation to that side so if a different number up so left has to draw up , up to draw right, right to draw down, down to draw to the left
                            upcubeinfo.CalculateMesh(2);
                            rightcubeinfo.CalculateMesh(3);
                            downcubeinfo.CalculateMesh(4);
                            corner = false;
                        }
                    }
                    else if (InfoHolder.GetState() == 2)
                    {
                        // Matches the pairing OnMouseDown sets when it marks a curve, click mode
                        // equal to height-1. Such a tile is drawn curved instead of being raised,
                        // and neighbouring curves are dropped.
                        if (cliffcorner == true &&
                            ((InfoHolder.GetClickMode() == 0 && height == 1) || 
                            (InfoHolder.GetClickMode() == 1 && height == 2) || 
                            (InfoHolder.GetClickMode() == 2 && height == 3)))
                        {
                            
                            SetCliffCurves();
                            if (leftcubeinfo.cliffcorner)
                            {
                                leftcubeinfo.cliffcorner = false;
                                leftcubeinfo.CalculateMesh(0);
                            }
                            if (upcubeinfo.cliffcorner)
                            {
                                upcubeinfo.cliffcorner = false;
                                upcubeinfo.CalculateMesh(0);
                            }
                            if (rightcubeinfo.cliffcorner)
                            {
                                rightcubeinfo.cliffcorner = false;
                                rightcubeinfo.CalculateMesh(0);
                            }
                            if (downcubeinfo.cliffcorner)
                            {
                                downcubeinfo.cliffcorner = false;
                                downcubeinfo.CalculateMesh(0);
                            }
                        }
                        else if (height == 0 && InfoHolder.GetClickMode() == 0)
                        {
                            // Raising from 0 needs no neighbour check; higher levels go through
                            // CheckHeight.
                            transform.position += Vector3.up * 1.5f;
                            height = 1;
                            mg.PaintMap((int)(transform.position.x), (int)(transform.position.z), height + 1);
                            mg.PaintMapApply();
                            bc.center = Vector3.back;
                            WaterfallHeightHelper();
                        }
                        else if (height == 1 && InfoHolder.GetClickMode() == 1)
                        {
                            // Raising to 2 needs all eight surrounding cells at 1 or above; a
                            // stale curve is cleared whether or not the raise happens.
                            if (CheckHeight(1))
                            {
                                transform.position += Vector3.up * 1.5f;
                                height = 2;
                                mg.PaintMap((int)(transform.position.x), (int)(transform.position.z), height + 1);
                                mg.PaintMapApply();
                                bc.center = Vector3.back;
                                WaterfallHeightHelper();
                            }
                            if (cliffcorner)
                            {
                                cliffcorner = false;
                                CalculateMesh(0);
                            }
                            
                        }
                        else if (height == 2 && InfoHolder.GetClickMode() == 2)
                        {
                            if (CheckHeight(2))
                            {
                                transform.position += Vector3.up * 1.5f;
                                height = 3;
                                mg.PaintMap((int)(transform.position.x), (int)(transform.position.z), height + 1);
                                mg.PaintMapApply();
                                bc.center = Vector3.back;
                                WaterfallHeightHelper();
                            }
                        }
                        else if (height == 3 && InfoHolder.GetClickMode() == -1)
                        {
                            if (cliffcorner)
                            {
                                cliffcorner = false;
                                CalculateMesh(0);
                            }
                        }
                        else if (height == 3 && InfoHolder.GetClickMode() == 3)
                        {
                            // Lowering from 3 has no neighbour check; the lower levels go through
                            // CheckHeightAbove.
                            transform.position -= Vector3.up * 1.5f;
                            height = 2;
                            mg.PaintMap((int)(transform.position.x), (int)(transform.position.z), height + 1);
                            mg.PaintMapApply();
                            bc.center = Vector3.forward;
                            WaterfallHeightHelper();
                        }
                        else if (height == 2 && InfoHolder.GetClickMode() == 4)
                        {
                            if (CheckHeightAbove(2))
                            {
                                transform.position -= Vector3.up * 1.5f;
                                height = 1;
                                mg.PaintMap((int)(transform.position.x), (int)(transform.position.z), height + 1);
                                mg.PaintMapApply();
                                bc.center = Vector3.forward;
                                WaterfallHeightHelper();
                            }
                        }
                        else if (height == 1 && InfoHolder.GetClickMode() == 5)
                        {
                            if (CheckHeightAbove(1))
                            {
                                transform.position -= Vector3.up * 1.5f;
                                height = 0;
                                mg.PaintMap((int)(transform.position.x), (int)(transform.position.z), height + 1);
                                mg.PaintMapApply();
                                bc.center = Vector3.forward;
                                WaterfallHeightHelper();
                            
                            }
                        }
                        // This cube's height may have changed, so each neighbour's curve is
                        // rechecked and dropped when it no longer has two adjacent cells as high.
                        if (leftcubeinfo.cliffcorner && leftcubeinfo.CheckForCliffCorner() == false)
                        {
                            leftcubeinfo.SetCliffCorner(false);
                            leftcubeinfo.CalculateMesh(0);
                        }
                        if (upcubeinfo.cliffcorner && upcubeinfo.CheckForCliffCorner() == false)
                        {
                            upcubeinfo.SetCliffCorner(false);
                            upcubeinfo.CalculateMesh(0);
                        }
                        if (rightcubeinfo.cliffcorner && rightcubeinfo.CheckForCliffCorner() == false)
                        {
                            rightcubeinfo.SetCliffCorner(false);
                            rightcubeinfo.CalculateMesh(0);
                        }
                        if (downcubeinfo.cliffcorner && downcubeinfo.CheckForCliffCorner() == false)
                        {
                            downcubeinfo.SetCliffCorner(false);
                            downcubeinfo.CalculateMesh(0);
                        }
                    }
                    else if (InfoHolder.GetState() == 3)
                    {
                        // Grid coordinates come from truncating the world position; vertical moves
                        // do not change them.
                        int x = (int)(transform.position.x);
                        int z = (int)(transform.position.z);
                        // Adds when the cell is empty, marked as a corner, or of another type, and
                        // only with a nonzero type selected and click mode 1.
                        if ((pathstate == 0 || pathcorner != 0 || mg.GetPathType(x, z) != InfoHolder.GetStateState()) &&
                            InfoHolder.GetStateState() != 0 && InfoHolder.GetClickMode() == 1)
                        {
                            pathstate = 1;
                            mg.PaintMap(x, z, 5);
                            mg.PaintMapApply();
                            // The stored type folds in the height: type 3 at height 2 is stored as
                            // 3 + 16*2 = 35.
                            mg.SetPathType(x, z, (InfoHolder.GetStateState() + (16 * height)));
                        }
                        else if ((pathstate != 0 && mg.GetPathType(x, z) != InfoHolder.GetStateState()) || InfoHolder.GetClickMode() == 0)
                        {
                            
                            // Clears the path, restores the height-based paint value and drops any
                            // corner code.
                            pathstate = 0;
                            mg.PaintMap(x, z, height + 1);
                            mg.PaintMapApply();
                            mg.SetPathType(x, z, 0);
                            pathcorner = 0;
                        }

                        // This cell is recomputed first, so the neighbours below read its new path
                        // state.
                        CalculatePath(true);
                        // A diagonal neighbour is recomputed only when it and both cells between
                        // it and this one hold a path, since its diagonal bit depends on all
                        // three.
                        if (mg.GetPathState(x - 1, z + 1) * mg.GetPathState(x, z + 1) * mg.GetPathState(x - 1, z) != 0)
                        {
                            leftcubeinfo.GetCubeInfo(1).CalculatePath(false);
                        }
                        if (mg.GetPathState(x, z + 1) != 0)
                        {
                            upcubeinfo.CalculatePath(false);
                        }
                        if (mg.GetPathState(x + 1, z + 1) * mg.GetPathState(x, z + 1) * mg.GetPathState(x + 1, z) != 0)
                        {
                            upcubeinfo.GetCubeInfo(2).CalculatePath(false);
                        }
                        if (mg.GetPathState(x + 1, z) != 0)
                        {
                            rightcubeinfo.CalculatePath(false);
                        }
                        if (mg.GetPathState(x + 1, z - 1) * mg.GetPathState(x, z - 1) * mg.GetPathState(x + 1, z) != 0)
                        {
                            rightcubeinfo.GetCubeInfo(3).CalculatePath(false);
                        }
                        if (mg.GetPathState(x, z - 1) != 0)
                        {
                            downcubeinfo.CalculatePath(false);
                        }
                        if (mg.GetPathState(x - 1, z - 1) * mg.GetPathState(x, z - 1) * mg.GetPathState(x - 1, z) != 0)
                        {
                            downcubeinfo.GetCubeInfo(0).CalculatePath(false);
                        }
                        if (mg.GetPathState(x - 1, z) != 0)
                        {
                            leftcubeinfo.CalculatePath(false);
                        }
                        // CalculatePath only sets pixels; the texture is applied once here, after
                        // all nine cells have been written.
                        InfoHolder.GetTexture().Apply();
                    }
                    else if (InfoHolder.GetState() == 8 && InfoHolder.GetStateState() == 4)
                    {
                        if (InfoHolder.GetClickMode() == 1)
                        {
                            // Sand is only placed on flat ground tiles in state 0 that are not
                            // sand yet; the tile sinks 0.25 units and the paint map gets 8.
                            if (height == 0 && state == 0 && !mg.GetSand((int)(transform.position.x), (int)(transform.position.z)))
                            {
                                mg.SetSand((int)(transform.position.x), (int)(transform.position.z), true);
                                rend.sharedMaterials = new Material[] {mg.GetGroundMat(true)};
                                transform.position += Vector3.down * 0.25f;
                                mg.PaintMap((int)(transform.position.x), (int)(transform.position.z), 8);
                                mg.PaintMapApply();
                            }
                        }
                        else if (InfoHolder.GetClickMode() == 0)
                        {
                            // Removing sand reverses the placement: ground material, paint value
                            // 1, and the tile rises 0.25 units.
                            if (height == 0 && state == 0 && mg.GetSand((int)(transform.position.x), (int)(transform.position.z)))
                            {
                                mg.SetSand((int)(transform.position.x), (int)(transform.position.z), false);
                                rend.sharedMaterials = new Material[] {mg.GetGroundMat(false)};
                                mg.PaintMap((int)(transform.position.x), (int)(transform.position.z), 1 );
                                transform.position += Vector3.up * 0.25f;
                                mg.PaintMapApply();
                            }
                        }
                    }
                    // Marks the cube as edited and registers it with MakeGrid.current; changed
                    // stays true until ChangeTick runs.
                    changed = true;
                    MakeGrid.current.AddCubeToChange(this);
                    
                }
            }
        }
    }
    /// <summary>
    /// Does nothing unless cliffcorner is set. Otherwise it draws mesh 8 and turns it toward the
    /// two neighbours at exactly this height: left and up 0 degrees, up and right 90, right and
    /// down 180, down and left 270. If no pair matches, the mesh changes but the rotation is left
    /// as it was.
    /// </summary>
    public void SetCliffCurves() 
    {
            if (cliffcorner)
            {
                int l = leftcubeinfo.GetHeight();
                int u = upcubeinfo.GetHeight();
                int r = rightcubeinfo.GetHeight();
                int d = downcubeinfo.GetHeight();
                mesh.sharedMesh = mg.GetCube(8);
                if (l == height && u == height)
                {
                    transform.rotation = Quaternion.Euler(Vector3.left * 90);
                }
                else if (u == height && r == height)
                {
                    transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.up * 90);
                }
                else if (r == height && d == height)
                {
                    transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.up * 180);
                }
                else if (d == height && l == height)
                {
                    transform.rotation = Quaternion.Euler(Vector3.left * 90 + Vector3.up * 270);
                }
            }
    }
    /// <summary>
    /// Rebuilds this cell's eight-neighbour path mask and writes the matching tile code both into
    /// the path texture and into MakeGrid's path state. The texture still needs Apply from the
    /// caller.
    /// </summary>
    public void CalculatePath(bool yes)
    {
        
        // |1 |2 |4
        // |8 |v |32
        // |64|128|256
        int dict = 0;
        SidesExtended s = 0;
        int x = (int)(transform.position.x);
        int z = (int)(transform.position.z);
        int s1 = mg.GetPathTypeActual(x, z);
        int s2 = mg.GetPathState(x, z + 1);
        int s3 = mg.GetPathState(x + 1, z);
        int s4 = mg.GetPathState(x, z - 1);
        int s5 = mg.GetPathState(x - 1, z);
        int s6 = mg.GetPathTypeActual(x, z + 1);
        int s7 = mg.GetPathTypeActual(x + 1, z);
        int s8 = mg.GetPathTypeActual(x, z - 1);
        int s9 = mg.GetPathTypeActual(x - 1, z);

        // The mask is built only for cells that hold a path; other cells are written as black with
        // path state 0.
        if (pathstate != 0)
        {
            // A diagonal bit needs the diagonal and both cells between it and this one to hold
            // paths, all with this cell's actual type. Example: north-west counts only when north,
            // west and north-west all match.
            if (mg.GetPathState(x - 1, z + 1) * s2 * s5 != 0 && mg.GetPathTypeActual(x - 1, z + 1) == s1 && s6 == s1 && s9 == s1) // if the others are the same code then it is surrounded so no square!
            {
                s |= SidesExtended.nw;
                
            }
            // A joined side cancels a corner code that contradicts it: north clears 3 and 4, east
            // clears 1 and 3, south clears 1 and 2, and west clears 2 and 4.
            if (mg.GetPathState(x, z + 1) != 0 && mg.GetPathTypeActual(x, z + 1) == s1)
            {
                s |= SidesExtended.n;
                if (pathcorner == 3 || pathcorner == 4)
                {
                    pathcorner = 0;
                }
                
            }
            if (mg.GetPathState(x + 1, z + 1) * s2 * s3 != 0 && mg.GetPathTypeActual(x + 1, z + 1) == s1 && s6 == s1 && s7 == s1) //if all 5 are the same then no square
            {
                s |= SidesExtended.ne;
                
            }
            if (mg.GetPathState(x + 1, z) != 0 && mg.GetPathTypeActual(x + 1, z) == s1)
            {
                s |= SidesExtended.e;
                if (pathcorner == 1 || pathcorner == 3)
                {
                    pathcorner = 0;
                }
                
            }
            if (mg.GetPathState(x + 1, z - 1) * s4 * s3 != 0 && mg.GetPathTypeActual(x + 1, z - 1) == s1 && s8 == s1 && s7 == s1) //if all 5 are the same then no square
            {
                s |= SidesExtended.se;
            }
            if (mg.GetPathState(x, z - 1) != 0 && mg.GetPathTypeActual(x, z - 1) == s1)
            {
                s |= SidesExtended.s;
                if (pathcorner == 1 || pathcorner == 2)
                {
                    pathcorner = 0;
                }
                
            }
            if (mg.GetPathState(x - 1, z - 1) * s4 * s5 != 0 && mg.GetPathTypeActual(x - 1, z - 1) == s1 && s8 == s1 && s9 == s1)
            {
                s |= SidesExtended.sw;
            }
            if (mg.GetPathState(x - 1, z) != 0 && mg.GetPathTypeActual(x - 1, z) == s1)
            {
                s |= SidesExtended.w;
                if (pathcorner == 2 || pathcorner == 4)
                {
                    pathcorner = 0;
                }
                
            }
            // The mask is mapped to a tile code by MakeGrid; that code is both written to the
            // texture and stored as this cell's path state.
            dict = mg.GetDict((int) s);
            path = true;
            if (pathcorner != 0)
            {
                // Red carries dict*2 and green the actual type*2, both over 255. Blue carries 55
                // plus the corner code, so corner 2 gives 57/255 in blue.
                InfoHolder.GetTexture().SetPixel(x, z, Color.blue * (55 + pathcorner) / 255f + Color.green * mg.GetPathTypeActual(x, z) * 2 / 255f + Color.red * (dict * 2 / 255f));
            }
            else if (pathcorner == 0)
            {
                InfoHolder.GetTexture().SetPixel(x, z, Color.green * mg.GetPathTypeActual(x, z) * 2 / 255f + Color.red * (dict * 2 / 255f));
            }
            // Neighbours test this value for nonzero, so storing the tile code here marks the cell
            // as holding a path for them.
            mg.SetPathState(x, z, dict);
            
        }
        else
        {
            InfoHolder.GetTexture().SetPixel(x, z, Color.black);
            mg.SetPathState(x, z, 0);
        }
        
    }
    /// <summary>
    /// Rechecks this tile's waterfall and redraws it, through CalculateMesh(5).
    /// </summary>
    public void RefreshWaterfallMesh()
    {
        CalculateMesh(5);
    }
    /// <summary>
    /// A missing neighbour counts as state 1, so CalculateMesh treats an edge of the grid as a
    /// joined side.
    /// </summary>
    int GetLeftState()
    {
        if (leftcubeinfo != null)
        {
            return (leftcubeinfo.GetState());
        }
        else return(1);
    }
    int GetRightState()
    {
        if (rightcubeinfo != null)
        {
            return (rightcubeinfo.GetState());
        }
        else return(1);
    }
    int GetUpState()
    {
        if (upcubeinfo != null)
        {
            return(upcubeinfo.GetState());
        }
        else return(1);
    }
    int GetDownState()
    {
        if (downcubeinfo != null)
        {
            return(downcubeinfo.GetState());
        }
        else return(1);
    }
    /// <summary>
    /// Only the value 5 changes behaviour: it re-runs CheckWaterfallPlacement on a state 1 tile
    /// first. Any other value just redraws. Returns false only when that check demotes the tile to
    /// state 0.
    /// </summary>
    public bool CalculateMesh(int loading) //5 to recheck the waterfall
    {
        bool returner = true;
        // Covers calls that arrive before Start has cached the components.
        if (mesh == null)
        {
            mesh = GetComponent<MeshFilter>();
            rend = GetComponent<Renderer>();
        }
        if (loading == 5 && state == 1)
        {
            waterfallstate = CheckWaterfallPlacement();
            // A valid direction always rebuilds the child, so its rotation follows the current
            // direction.
            if (waterfallstate > 0)
            {
                if (waterfall != null)
                {
                    Destroy(waterfall);
                }
                waterfall = new GameObject("waterfall");
                waterfall.transform.parent = gameObject.transform;
                waterfall.transform.localScale = Vector3.one;
                waterfall.transform.localPosition = Vector3.zero;
                waterfallrotation = Quaternion.Euler(Vector3.left * 90 + Vector3.up * 90 * (waterfallstate - 1));
                waterfall.transform.rotation = waterfallrotation;
                waterfall.AddComponent<MeshFilter>().mesh = mg.GetWaterfall(0);
                waterfall.AddComponent<MeshRenderer>();
                waterfall.GetComponent<Renderer>().material = mg.GetWaterfallMat();
            }
            else if (waterfallstate == -1)
            {
                // The tile is demoted before the mesh is chosen, so the state 0 branch below draws
                // it as ground in the same call.
                state = 0;
                returner = false;
                mg.PaintMap((int)(transform.position.x), (int)(transform.position.z), height + 1);
                mg.PaintMapApply();
                if (waterfall != null)
                {
                    Destroy(waterfall);
                }
                waterfallstate = 0;
            }
            else if (waterfallstate == 0)
            {
                if (waterfall != null)
                {
                    Destroy(waterfall);
                    waterfallstate = 0;
                }
            }
        }
        bool sand = mg.GetSand((int)(transform.position.x), (int)(transform.position.z));
        // Ground tiles use flat mesh 0 at the base rotation, or the curve when cliffcorner is set.
        if (state == 0)
        {
            if (cliffcorner == false)
            {
                
                transform.rotation = Quaternion.Euler(new Vector3(-90, 0, 180));
                mesh.sharedMesh = mg.GetCube(0);
            }
            else 
            {
                SetCliffCurves();
            }

            bool fakewater = mg.GetFakeWater((int)(transform.position.x), (int)(transform.position.z));
            // Fake water takes precedence over sand when choosing the ground material.
            if (!sand && !fakewater)
            {
                rend.sharedMaterials = new Material[] {mg.GetGroundMat(sand)};
            }
            else if (fakewater)
            {
                rend.sharedMaterials = new Material[] {mg.GetFakeWaterMat()};
            }
            else 
            {
                rend.sharedMaterials = new Material[] {mg.GetSandMat()};
            }
            corner = false;
        }
        if (state == 1)
        {
            Sides s = 0;
            // st counts the open water sides, 0 to 4.
            int st = 0;
            // A side joins when the neighbour is state 1 or missing, or when this tile's waterfall
            // points that way.
            if (GetLeftState() == 1 || waterfallstate == 1)
            {
                s |= Sides.left;
                st++;
            }
            if (GetUpState() == 1 || waterfallstate == 2)
            {
                s |= Sides.up;
                st++;
            }
            if (GetRightState() == 1 || waterfallstate == 3)
            {
                s |= Sides.right;
                st++;
            }
            if (GetDownState() == 1 || waterfallstate == 4)
            {
                s |= Sides.down;
                st++;
            }

            // Two material slots hold the ground and the stencil for this height; four joined
            // sides replace them with the stencil alone.
            rend.sharedMaterials = new Material[] {mg.GetGroundMat(sand), mg.GetStencilMat(height)};

            // No joined side gives mesh 1; the rotation is left unchanged.
            if (st == 0)
            {
                mesh.sharedMesh = mg.GetCube(1);
            }
            // One joined side gives mesh 2 turned toward it: left 0 degrees, up 90, right 180,
            // down 270.
            if (st == 1)
            {
                mesh.sharedMesh = mg.GetCube(2);
                if ((s & Sides.up) != 0)
                {
                    transform.rotation = Quaternion.Euler(new Vector3(-90, 90, 180));
                }
                else if ((s & Sides.right) != 0)
                {
                    transform.rotation = Quaternion.Euler(new Vector3(-90, 180, 180));
                }
                else if ((s & Sides.down) != 0)
                {
                    transform.rotation = Quaternion.Euler(new Vector3(-90, 270, 180));
                }
                else 
                {
                    transform.rotation = Quaternion.Euler(new Vector3(-90, 0, 180));
                }
                corner = false;
            }
            // Opposite sides give the straight mesh 4 at 0 or 90 degrees. Adjacent sides give the
            // L mesh, 3 or 7 depending on corner, turned by the pair: left and up 0, up and right
            // 90, right and down 180, down and left 270.
            if (st == 2)
            {
                if (((s & Sides.left) != 0 && (s & Sides.right) != 0)) 
                {
                    transform.rotation = Quaternion.Euler(new Vector3(-90, 0, 180));
                    mesh.sharedMesh = mg.GetCube(4);
                    corner = false;
                }
                else if (((s & Sides.up) != 0 && (s & Sides.down) != 0))
                {
                    transform.rotation = Quaternion.Euler(new Vector3(-90, 90, 180));
                    mesh.sharedMesh = mg.GetCube(4);
                    corner = false;
                }
                else if (corner == false)
                {
                    mesh.sharedMesh = mg.GetCube(3);
                    
                }
                else if (corner == true)
                {
                    mesh.sharedMesh = mg.GetCube(7);
                }
                if ((s & Sides.left) != 0 && (s & Sides.up) != 0)
                {
                    transform.rotation = Quaternion.Euler(new Vector3(-90, 0, 180));
                }
                else if ((s & Sides.up) != 0 && (s & Sides.right) != 0)
                {
                    transform.rotation = Quaternion.Euler(new Vector3(-90, 90, 180));
                }
                else if ((s & Sides.right) != 0 && (s & Sides.down) != 0)
                {
                    transform.rotation = Quaternion.Euler(new Vector3(-90, 180, 180));
                }
                else if ((s & Sides.down) != 0 && (s & Sides.left) != 0)
                {
                    transform.rotation = Quaternion.Euler(new Vector3(-90, 270, 180));
                }
                
            }
            // Three joined sides give mesh 5, turned by the missing side: missing left 90 degrees,
            // missing up 180, missing right 270, missing down 0.
            if (st == 3)
            {
                mesh.sharedMesh = mg.GetCube(5);
                if ((s & Sides.up) != 0 && (s & Sides.right) != 0 && (s & Sides.down) != 0)
                {
                    transform.rotation = Quaternion.Euler(new Vector3(-90, 90, 180));
                }
                else if ((s & Sides.left) != 0 && (s & Sides.right) != 0 && (s & Sides.down) != 0)
                {
                    transform.rotation = Quaternion.Euler(new Vector3(-90, 180, 180));
                }
                else if ((s & Sides.up) != 0 && (s & Sides.down) != 0 && (s & Sides.left) != 0)
                {
                    transform.rotation = Quaternion.Euler(new Vector3(-90, 270, 180));
                }
                else 
                {
                    transform.rotation = Quaternion.Euler(new Vector3(-90, 0, 180));
                }
                corner = false;
                
            }
            // All four sides joined: mesh 6 with the stencil material only.
            if (st == 4)
            {
                rend.sharedMaterials = new Material[] {mg.GetStencilMat(height)};
                mesh.sharedMesh = mg.GetCube(6);
                corner = false;
            }
            
        }
        // Restores the waterfall's world rotation after the parent was rotated above.
        if (waterfall != null)
        {
            waterfall.transform.rotation = waterfallrotation;
        }
        return returner;
    }

    /// <summary>
    /// Reduces i modulo 4 so 4 maps back to left and 5 to up. A negative i stays negative under
    /// C#'s % and returns null.
    /// </summary>
    public CubeInfoHolder ReturnCubeInfo(int i)
    {
        i %= 4;
        if (i == 0)
        {
            return leftcubeinfo;
        }
        else if (i == 1)
            return upcubeinfo;
        else if (i == 2)
        {
            return rightcubeinfo;
        }
        else if (i == 3)
        {
            return downcubeinfo;
        }
        return null;
    }
}
