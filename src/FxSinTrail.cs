/*
 * Moves a Trail2D along an arc from a start point to a destination. Go sets up the path, a random
 * sideways amplitude and a speed. Each Update then advances along the straight line and adds a
 * half-sine sideways offset, so the trail leaves the line and rejoins it at the end. Once the
 * distance is covered, the component removes itself if m_AutoDestroy is set.
 */
using UnityEngine;

public class FxSinTrail : MonoBehaviour
{
    protected Trail2D m_Trail = null;
    protected Vector2 m_Origin;
    protected Vector2 m_Direction;
    protected Vector2 m_Left;
    protected float m_Amplitude;
    protected float m_LinearDistance;
    protected float m_LinearSpeed;
    protected float m_LinearPosition;
    public float m_Speed = 10.0f;
    public float m_AmplitudeMin = 0.0f; // in % (0 <= value <= 1)
    public float m_AmplitudeMax = 1.0f; // % (0 <= value <= 1)
    public bool m_AutoDestroy = true;

    void Start()
    {
        m_Trail = gameObject.GetComponent<Trail2D>();
        m_Trail.On();
    }

    void Update()
    {
        if (m_LinearPosition < m_LinearDistance)
        {
            m_LinearPosition += m_LinearSpeed * Time.deltaTime;
            // The angle runs from 0 to π over the trip, so the offset is zero at both ends and
            // largest midway.
            float linearAngle = m_LinearPosition * Mathf.PI / m_LinearDistance;
            Vector2 linearPos = m_Origin + m_LinearPosition * m_Direction + (Mathf.Sin(linearAngle) * m_Amplitude) * m_Left;
            m_Trail.Move(linearPos, -1);
        }
        else if (m_AutoDestroy)
        {
            // Destroy(this) removes only this component, not its GameObject or the trail.
            Destroy(this);
        }
    }

    public void Go(Vector2 _Start, Vector2 _Destination)
    {
        Vector2 _Trajectory = _Destination - _Start;
        m_Origin = _Start;
        m_LinearDistance = _Trajectory.magnitude;
        m_Direction = _Trajectory;
        m_Direction.Normalize();
        // The direction rotated a quarter turn counterclockwise, used as the axis for the sideways
        // offset.
        m_Left.x = -m_Direction.y;
        m_Left.y = m_Direction.x;
        // Half the distance times a random fraction between the two limits: a distance of 200 with
        // limits 0 and 1 gives 0 to 100.
        m_Amplitude = Random.Range(m_LinearDistance * m_AmplitudeMin * 0.5f, m_LinearDistance * m_AmplitudeMax * 0.5f);
        // Scales with the square root of the screen area: m_Speed 10 on 1920x1080 gives
        // sqrt(20736000), about 4554 per second.
        m_LinearSpeed = Mathf.Sqrt(m_Speed * Screen.width * Screen.height);
        m_LinearPosition = 0;

        if (m_Amplitude > 0.01f) // ~0
        {
            // Wider arcs move more slowly along the line: amplitude 100 over a distance of 200
            // gives a factor of 0.85.
            m_LinearSpeed *= 1.0f - m_Amplitude * 0.3f / m_LinearDistance;
            // Picks the side of the bend at random.
            if (Random.value > 0.5f)
            {
                m_Amplitude = -m_Amplitude;
            }
        }
        else
        {
            m_Amplitude = 0.0f;
        }

        // Go may come before Start, right after the component is added.
        m_Trail = gameObject.GetComponent<Trail2D>();
        m_Trail.On();
    }
}
