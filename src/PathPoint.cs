using System;
using System.Collections.Generic;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif


public sealed class  PathPoint : PathItem
{
    public static readonly Color C1= new Color( 0.8f, 0.0f, 0.8f );
    public static readonly Color C2= Color.Lerp(C1, Color.white, 0.5f);

    public const float HeightFromGround= 2 *0.4f;
    private static  Vector3  GizmoSize= Vector3.one *HeightFromGround*2;

    public int   PointId;
    public Path  Path;

    [Space(6)]
    public PathSegment[]  SegmentsIn;
    [Space(6)]
    public PathSegment[]  SegmentsOut;


    public override Path  PathParent
    {
        get{ return  Path; }
    }


    public void  AddSegmentsToList( LinkedList<PathSegment> segments, int operationMarker= -1 )
    {
        if( operationMarker < 0 )
        {
            foreach( var seg in SegmentsIn )
                segments.AddLast( seg );
            foreach( var seg in SegmentsOut )
                segments.AddLast( seg );
        }
        else
        {
            for( int type=0; type<2; type++ )
            foreach( var seg in (type==0 ? SegmentsIn : SegmentsOut) )
            {
                if( seg.OperationMarker != operationMarker )
                {
                    segments.AddLast( seg );
                    seg.OperationMarker = operationMarker;
                }
            }
        }
    }

    protected override Color   SelectedGizmoColor { get{ return C1;} }
    protected override Color   NormalGizmoColor { get{ return C2; } }

    public void OnDrawGizmos()
    {
        if( !CanDrawGizmo() )
            return;

        Gizmos.color= GetCurrentGizmoColor();

        Gizmos.DrawCube( Position, GizmoSize );
    }

    public static void  RefreshGizmosScale( float scaleXZ, float scaleY= 1.0f ) // we use a constant size regardless of the distance to camera
    {
        GizmoSize= Vector3.one *HeightFromGround*2;
        GizmoSize.x*= scaleXZ;
        GizmoSize.y*= scaleY;
        GizmoSize.z*= scaleXZ;
    }

    public override bool CanLinkTo( PathItem other )
    {
        if( !base.CanLinkTo( other ) || !(other is PathPoint) )
            return false;

        foreach( var seg in SegmentsIn )
            if( seg.PointStart == other )
                return false;
        foreach( var seg in SegmentsOut )
            if( seg.PointEnd == other )
                return false;

        return true;
    }

    // returns the segment that is added
    public PathSegment  LinkToPoint( PathPoint point, bool curved, PathsManager  manager )
    {
        return LinkToPoint( point, curved ? -1 : 0, manager );
    }
    public PathSegment  LinkToPoint( PathPoint point, float endsLength, PathsManager  manager )
    {
        PathSegment newSegment= PathSegment.Create( this, point, endsLength, manager );
        AddSegment( newSegment, false );

        point.AddSegment( newSegment, true );

        if( manager.InGame )
            newSegment.gameObject.SetActive( true );

        return newSegment;
    }

    public void  UnlinkPoint( PathPoint point )
    {
        PathSegment segment= null;
        for( int i=0; i<SegmentsIn.Length; i++ )
        {
            if( SegmentsIn[i].PointStart == point )
            {
                segment= SegmentsIn[i];
                break;
            }
        }
        if( segment == null )
        {
            for( int i=0; i<SegmentsOut.Length; i++ )
            {
                if( SegmentsOut[i].PointEnd == point )
                {
                    segment= SegmentsOut[i];
                    break;
                }
            }
        }

        if( segment != null )
        {
            segment.PrepareDestroy();
            GameObject.DestroyImmediate( segment.gameObject );
        }
    }

    public void  UnlinkAll()
    {
        for( int i=SegmentsIn.Length-1; i>=0; i-- )
        {
            var seg= SegmentsIn[i];
            seg.PrepareDestroy();
            GameObject.DestroyImmediate( seg.gameObject );
        }
        for( int i=SegmentsOut.Length-1; i>=0; i-- )
        {
            var seg= SegmentsOut[i];
            seg.PrepareDestroy();
            GameObject.DestroyImmediate( seg.gameObject );
        }
    }

    public static PathPoint  Create( Path path, Vector3 position, Quaternion rotation, PathsManager  manager )
    {
        GameObject  newPointGO= (GameObject)GameObject.Instantiate( manager.PathPointPrefab, position, rotation );
        newPointGO.name=  string.Format( "Point{0}{1:000}", !global::Path.ExtendingPath?"_":"Ex_", path.NextPointId );
        newPointGO.transform.parent= path.transform;
        PathPoint newPoint= newPointGO.GetComponent<PathPoint>();

        newPoint.PointId= path.NextPointId;
        newPoint.Path= path;

        return  newPoint;
    }

    public void  AddSegment( PathSegment segment, bool inSegment )
    {
        if( inSegment )
        {
            int idxLast= SegmentsIn.Length;
            Array.Resize( ref SegmentsIn, idxLast +1 );
            SegmentsIn[idxLast]= segment;
        }
        else
        {
            int idxLast= SegmentsOut.Length;
            Array.Resize( ref SegmentsOut, idxLast +1 );
            SegmentsOut[idxLast]= segment;
        }
    }

    public void  RemoveSegment( PathSegment segment, bool inSegment )
    {
        if( inSegment )
        {
            int idx= Array.IndexOf( SegmentsIn, segment );
            if( idx >= 0 )
            {
                int idxLast= SegmentsIn.Length-1;
                SegmentsIn[idx]= SegmentsIn[idxLast];
                Array.Resize( ref SegmentsIn, idxLast );
            }
        }
        else
        {
            int idx= Array.IndexOf( SegmentsOut, segment );
            if( idx >= 0 )
            {
                int idxLast= SegmentsOut.Length-1;
                SegmentsOut[idx]= SegmentsOut[idxLast];
                Array.Resize( ref SegmentsOut, idxLast );
            }
        }
    }

    public void  RecomputeSegmentsGeometry( bool useSideLengths= true )
    {
        foreach( var seg in SegmentsIn )
        {
            seg.ComputeGeometry( useSideLengths?seg.StartLength : -1.0f, 
                                 useSideLengths?seg.EndLength   : -1.0f             );
        }
        foreach( var seg in SegmentsOut )
        {
            seg.ComputeGeometry( useSideLengths?seg.StartLength : -1.0f, 
                                 useSideLengths?seg.EndLength   : -1.0f             );
        }
    }
}
