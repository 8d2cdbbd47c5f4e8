/*
 * Flies its object from a start point to a destination once Go is called. The path is a straight
 * line with a sine-shaped sideways offset, plus an optional circular wobble around the travel
 * axis. Update first waits out Delay, then advances the distance travelled at a fixed speed. Once
 * the whole distance is covered it raises MoveDone with the final position, may destroy the object
 * and stops.
 */
using UnityEngine;

public class BallisticMove : MonoBehaviour
{
    public float AmplitudeMin;
    public float AmplitudeMax = 1.0f;
    public float Speed = 10.0f;
    public float Delay;
    public bool AutoDestroy = true;
    public float RotationSpeed;
    public float RotationRadius;

    public delegate void EndHandler(object _Sender, Vector3 _Position);
    public event EndHandler MoveDone;

    protected Vector3 m_Origin;
    protected Vector3 m_Direction;
    protected Vector3 m_Left;

    protected float m_Amplitude;
    protected float m_Angle;
    
    protected float m_LinearDistance;
    protected float m_LinearSpeed;
    protected float m_LinearPosition;

    protected bool m_Running = false;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (!m_Running)
        {
            return;
        }
        if (Delay > 0.0f)
        {
            Delay -= Time.deltaTime;
            return;
        }

        if (m_LinearPosition < m_LinearDistance)
        {
            m_LinearPosition += m_LinearSpeed * Time.deltaTime;

            // The angle runs from 0 to PI over the path, so the sideways offset is zero at both
            // ends and peaks at the midpoint; at 5 of 10 units it equals the full amplitude.
            float angle = (m_LinearPosition * Mathf.PI) / m_LinearDistance;
            Vector3 pos = m_Origin + m_LinearPosition * m_Direction + Mathf.Sin(angle) * (m_Amplitude * m_Left);
            
            if (RotationSpeed > 0.0f && RotationRadius > 0)
            {
                m_Angle += RotationSpeed * Time.deltaTime;
                if (m_Angle > Mathf.PI * 2.0f)
                {
                    m_Angle -= Mathf.PI * 2.0f;
                }
                // Turning m_Left about the travel direction traces a circle of RotationRadius
                // around the path.
                Quaternion rot = Quaternion.AngleAxis(m_Angle * Mathf.Rad2Deg, m_Direction);
                Vector3 rotPos = rot * m_Left * RotationRadius;
                pos += rotPos;
            }

            gameObject.transform.position = pos;
        }
        else
        {
            if (MoveDone != null)
            {
                MoveDone(this, gameObject.transform.position);
            }
            if (AutoDestroy)
            {
                Destroy(gameObject, 0.25f);
            }
            m_Running = false;
        }
    }

    public void Go(Vector3 _Start, Vector3 _Destination)
    {
        Vector3 d = _Destination - _Start;
        m_Origin = _Start;
        m_LinearDistance = d.magnitude;
        m_Direction = d;
        m_Direction.Normalize();

        // m_Left is the direction turned a quarter turn in the XY plane; direction (1,0,0) gives
        // (0,1,0).
        m_Left.x = -m_Direction.y;
        m_Left.y = m_Direction.x;
        m_Left.z = 0.0f;

        // The amplitude is drawn between half the distance times AmplitudeMin and half the
        // distance times AmplitudeMax.
        m_Amplitude = Random.Range(m_LinearDistance * AmplitudeMin * 0.5f, m_LinearDistance * AmplitudeMax * 0.5f);
        m_LinearSpeed = Speed;
        m_LinearPosition = 0.0f;
        if (m_Amplitude > 0.01f)
        {
            // Wider arcs slow the forward speed: distance 10, amplitude 2 and Speed 10 give 10 ×
            // (1 − 0.06) = 9.4.
            m_LinearSpeed *= 1.0f - m_Amplitude * 0.30f / m_LinearDistance;
            // Half the time the arc bends to the other side.
            if (Random.value > 0.5f)
            {
                m_Amplitude = -m_Amplitude;
            }
        }
        else
        {
            // Amplitudes of 0.01 or less are dropped, so the path is straight.
            m_Amplitude = 0.0f;
        }

        if (RotationRadius > 0 && RotationSpeed > 0)
        {
            m_Angle = Random.Range(0, Mathf.PI * 2.0f);
        }

        gameObject.transform.position = m_Origin;
        m_Running = true;
    }


}
