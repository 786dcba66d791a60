using System.Collections.Generic;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif


public class Path : MonoBehaviour
{
    public enum AgentType   // do not modify the values as they are also saved
    {
        Any     = 0,
        Aircraft= 20,
        Vehicle = 40,
        Vessel  = 60,
        Person  = 80,
        Cam     = 100
    }

    [Space(10)]
    public PathPoint   FirstPoint;
    public int         NumPoints;
    public int         NextPointId;
    public int         NextSegmentId;

    [Space(6)]
    public PathsManager Manager;

    public int           PathId = -1;
    [HideInInspector]
    public int           CurrentOperationMarker= 1; // increment at every loop where one iteres over all path segments
    public static bool   ExtendingPath;

    [Space(8)]
    public bool          VisibleInTheEditor = true;

    LinkedList<PathSegment> segments = new LinkedList<PathSegment>();


    public PathSegment FirstSegment { get{ return segments.First.Value; } }
    public PathSegment LastSegment  { get{ return segments.Last.Value;  } }

    void Awake()
    {
        if( segments.Count==0 && FirstPoint != null ) // segments can be destroyed if InEditor
        {
            FirstPoint.AddSegmentsToList( segments, CurrentOperationMarker ); // if no segments have OperationMarker equal to CurrentOperationMarker, visualize only segments connected to FirstPoint
            FirstPoint.OperationMarker= CurrentOperationMarker;

            for( LinkedListNode<PathSegment> node=segments.First; node!=null; node=node.Next )
            {
                PathSegment seg= node.Value;
                PathPoint pointS= seg.PointStart;

                if( pointS.OperationMarker != CurrentOperationMarker )
                {
                    pointS.AddSegmentsToList( segments, CurrentOperationMarker );
                    pointS.OperationMarker= CurrentOperationMarker;
                }

                pointS= seg.PointEnd;

                if( pointS.OperationMarker != CurrentOperationMarker )
                {
                    pointS.AddSegmentsToList( segments, CurrentOperationMarker );
                    pointS.OperationMarker= CurrentOperationMarker;
                }
            }
        }
    }

    public SegProj  FindClosestSegmentProjection( Vector3 point, AgentType agentType=AgentType.Any, bool atStart=false /* agents starting on that segment as opposed to snapping to the segment */ )
    {
        return  FindClosestSegmentProjection( point, segments, agentType, atStart );
    }
    public static SegProj  FindClosestSegmentProjection( Vector3 point, IEnumerable<PathSegment> segments, AgentType agentType=AgentType.Any, bool atStart=false /* agents starting on that segment as opposed to snapping to the segment */ )
    {
        SegProj proj= null;
        foreach( var seg in segments )
        {
            if( (atStart && !seg.PrmsCanChooseAtStart(agentType)) || !seg.PrmsCanChoose(agentType) )
                continue;

            SegProj  segProj= seg.FindPointProjection( point );

            if( proj==null || proj>segProj )
                proj= segProj;
        }

        return proj;
    }
    public static SegProj  FindClosestSegmentProjection( Vector3 point, PathSegment initialSeg, float lateralDim, SegProj.SearchDir searchDir )
    {
        int RECURSION_MAX= 3;

        SegProj closestPrj= null;
        bool searchSiblings= false;

        if( (searchDir & SegProj.SearchDir.Siblings) != 0 )
        {
            searchSiblings= true;
            searchDir= searchDir & ~SegProj.SearchDir.Siblings;
        }

        int     firstOrderNext= 0;
        bool    firstOrderBackFirst;

        switch( searchDir )
        {
            case SegProj.SearchDir.BackOnly:
                firstOrderNext= 1;
                firstOrderBackFirst= true;
                break;

            case SegProj.SearchDir.ForwardOnly:
                firstOrderNext= 1;
                firstOrderBackFirst= false;
                break;

            case SegProj.SearchDir.BackFirst:
                firstOrderNext= 2;
                firstOrderBackFirst= true;
                break;

            case SegProj.SearchDir.ForwardFirst:
                firstOrderNext= 2;
                firstOrderBackFirst= false;
                break;

            default: // SegProj.SearchDir.Any
                firstOrderNext= 0;
                firstOrderBackFirst= false;
                break;
        }


        LinkedList<PathSegment>  segList= new LinkedList<PathSegment>();
        segList.AddFirst( initialSeg );

        while( segList.Count > 0 && RECURSION_MAX > 0 )
        {
            PathSegment  seg= segList.First.Value;

            SegProj  segProj= seg.FindPointProjection( point );

            if( closestPrj==null || closestPrj>segProj )
            {
                closestPrj= segProj;

                if( searchSiblings )
                {
                    // check siblings
                    foreach( var seg2 in seg.PointStart.SegmentsOut )
                    {
                        if( seg2 == seg )
                            continue;

                        segProj = seg2.FindPointProjection( point );

                        if( closestPrj > segProj )
                            closestPrj = segProj;
                    }

                    searchSiblings= false;
                }

                if( closestPrj.IsInside  &&  closestPrj.HDist <= lateralDim )
                    break; // on target!
            }

            // refresh list with children and parents
            for( int order=0; order<firstOrderNext; order++ )
            {
                PathSegment[] others= (order==0 && firstOrderBackFirst) || (order==1 && !firstOrderBackFirst)
                                      ? seg.PointStart.SegmentsIn // father
                                      : seg.PointEnd.SegmentsOut; // children

                foreach( var otherSeg in others )
                {
                    segProj = otherSeg.FindPointProjection( point );

                    if( closestPrj > segProj )
                        closestPrj = segProj;
                    
                    segList.AddLast( otherSeg );
                }

                if( closestPrj.IsInside  &&  closestPrj.HDist <= lateralDim )
                    return closestPrj; // on target!
            }


            segList.RemoveFirst();
            RECURSION_MAX--;
        }

        return closestPrj;
    }

    public float  CalculateTotalLength()
    {
        float  totalLength= 0;

        foreach( var seg in segments )
        {
            totalLength+= seg.TotalLength;
        }

        return totalLength;
    }

    public PathPoint  AddPoint( Vector3 pos, Vector3 fwd, PathPoint linkToPrevPoint=null, bool curvedSegment=false )
    {
        return AddPoint( pos, fwd, linkToPrevPoint, curvedSegment ? -1 : 0 );
    }
    public PathPoint  AddPoint( Vector3 pos, Vector3 fwd, PathPoint linkToPrevPoint, float endsLength )
    {
        PathPoint  newPoint= PathPoint.Create( this, pos, Quaternion.LookRotation(fwd), Manager );
        newPoint.gameObject.SetActive( true );

        NumPoints++;
        NextPointId++;

        if( linkToPrevPoint != null )
        {
            PathSegment seg= linkToPrevPoint.LinkToPoint( newPoint, endsLength, Manager );
            seg.gameObject.SetActive( true );
            NextSegmentId++;

            if( Manager.InGame )
                segments.AddLast( seg );
        }
        else if( FirstPoint == null )
        {
            FirstPoint= newPoint;
        }
        else
        {
            Debug.LogWarningFormat( "Path {0:0000} created point {1:000} without providing a link", PathId, newPoint.PointId );
        }

        return newPoint;
    }

    public PathSegment  AddSegment( PathSegment appendAfterSegment, float dist, bool planar, bool copyPrms= true )
    {
        if( appendAfterSegment == null )
            appendAfterSegment= segments.Last.Value;
        
        PathPoint  lastPoint= appendAfterSegment.PointEnd;

        Vector3  destFwd= planar ? Useful.GetPlanarVector(lastPoint.Forward,true) : lastPoint.Forward;
        PathPoint  newPoint= PathPoint.Create( this, 
                                               lastPoint.Position + lastPoint.Forward *dist, 
                                               Quaternion.LookRotation(destFwd), Manager );
        newPoint.gameObject.SetActive( true );

        PathSegment newSegment= lastPoint.LinkToPoint( newPoint, false/*curvedSeg*/, Manager );
        newSegment.gameObject.SetActive( true );

        if( copyPrms )
            newSegment.PrmsCopyFromOther( appendAfterSegment );

        segments.AddLast( newSegment );

        NumPoints++;
        NextPointId++;
        NextSegmentId++;

        return  newSegment;
    }

    public bool  TryExtendPath( PathSegment segmentToExtendFrom )
    {
        float  dist= segmentToExtendFrom.PrmsExtendableDist();

        if( dist <= 0.0f )
            return false;

        ExtendingPath= true;
        AddSegment( segmentToExtendFrom, dist, true, true );
        ExtendingPath= false;

        return  true;
    }

    public void  ModifyAllSegmentsParam( PathSegment.Param prm, bool allowAppendPrm )
    {
        foreach( var seg in segments )
        {
            seg.AppendModifyParams( prm, allowAppendPrm );
        }
    }
}
