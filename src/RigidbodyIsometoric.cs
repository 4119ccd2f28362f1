/*
 * Simulates a simple projectile on a 2D plane without Unity physics. AddForce adds gravity to a
 * stored velocity, moves a stored position by that velocity, and writes the result to the
 * transform. The static helpers treat a launch vector as the initial velocity and give its flight
 * time, its apex position and a sampled path in closed form. Callers set OriginalPos before
 * stepping, and Initialize clears the fall speed that has built up.
 */
using UnityEngine;
using System.Collections.Generic;

public class RigidbodyIsometoric : MonoBehaviour
{

	private const float GRAVITY = 9.8f;
	private Vector2 _originalPos;
	/// <summary>
	/// Only gravity builds up here; the force passed to AddForce is applied as a displacement for
	/// that step and is never stored.
	/// </summary>
	private Vector2 _velocity = Vector2.zero;
	private const float gravityScale = 1.0f;
	
	public Vector2 OriginalPos
	{
		get{ return _originalPos; }
		set{ _originalPos = value; }
	}

	public void Initialize()
	{
		_velocity = Vector2.zero;
	}

	public void AddForce( Vector2 force )
	{
		AddForce(force, Time.deltaTime);
	}
	
	public void AddForce( Vector2 force, float deltaTime )
	{
		// Velocity is updated before it moves the position, so even the first step after
		// Initialize drops by deltaTime squared times 9.8.
		_velocity.y -= deltaTime * GRAVITY * gravityScale;
		_originalPos += deltaTime * _velocity;
		
		_originalPos += force * deltaTime;
		
		gameObject.transform.position = _originalPos;
	}
	
	public static float FlightDuration( Vector2 force )
	{
		float length = force.magnitude;
		
		float seigenRad = Mathf.Atan2(force.normalized.y, force.normalized.x);
		float seigenDeg = seigenRad * 180 / Mathf.PI;
		// Angles of 90° or more are shifted down by 90 so that the cosine below still gives the
		// vertical part for a leftward throw; (-3, 4) gives 126.87° → 36.87°, cos 0.8, y = 4.
		float deg = seigenDeg < 90 ? seigenDeg : seigenDeg - 90; 
		float rad = deg * Mathf.PI / 180; 
		
		float y = 0f;
		
		if( force.x > 0 )
		{
			y = length * Mathf.Sin(rad);
		}else{
			y = length * Mathf.Cos(rad);
		}
		
		// 4.9 is half of 9.8, so y / 4.9 is 2y / g, the time to rise and fall back to launch
		// height; (3, 4) gives 4 / 4.9 ≈ 0.82 s.
		float yEnd = y/4.9f;
		
		return yEnd;
	}
	
	public static Vector2 TopPosition( Vector2 origin, Vector2 force )
	{
		float length = force.magnitude;
		
		float seigenRad = Mathf.Atan2(force.normalized.y, force.normalized.x);
		float seigenDeg = seigenRad * 180 / Mathf.PI;
		float deg = seigenDeg < 90 ? seigenDeg : seigenDeg - 90; 
		float rad = deg * Mathf.PI / 180; 
		
		float y = 0f;
		
		if( force.x > 0 )
		{
			// y² / 19.6 is y² / 2g, the apex height above origin; for (3, 4) this is 16 / 19.6 ≈
			// 0.82.
			y = length * Mathf.Sin(rad) * (length * Mathf.Sin(rad)) /19.6f;
		}else{
			y = length * Mathf.Cos(rad) * (length * Mathf.Cos(rad)) /19.6f;
		}
		
		// This is the full range v² sin 2θ / g, 25 × 0.96 / 9.8 ≈ 2.45 for (3, 4); the apex sits
		// at half of it, on the side force.x points to.
		float x = length * length * Mathf.Sin(2*rad)/GRAVITY;
		
		float xEnd = force.x > 0 ? origin.x + x * 0.5f : origin.x - x *0.5f; 
		float yEnd = origin.y + y;
		
		return new Vector2(xEnd, yEnd);
	}
	
	public static void GetPath( List<Vector2> listToFill, Vector2 origin, Vector2 force, int divisionNum = 20 )
	{
		listToFill.Clear();
		float length = force.magnitude;
		
		float seigenRad = Mathf.Atan2(force.normalized.y, force.normalized.x);
		float seigenDeg = seigenRad * 180 / Mathf.PI;
		// Unlike the helpers above, the raw angle is kept, so cos and sin below give the signed
		// components directly.
		float rad = seigenDeg * Mathf.PI / 180; 
		float durationAll = FlightDuration(force);
		
		float duration = durationAll / divisionNum;
		
		// Samples start at t = 0 and stop one step before durationAll, so the landing point is
		// left out; a divisionNum of zero or less leaves the list empty.
		for( int i=0; i<divisionNum; i++ )
		{
			float t = duration * i;
			
			float x = length * Mathf.Cos(rad) * t;
			float y = length * Mathf.Sin(rad) * t - (float)(4.9f * t * t);
			listToFill.Add(new Vector2(origin.x + x, origin.y + y));
		}
	}
}
