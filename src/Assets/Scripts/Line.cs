/*
 * Draws a rope-like line from a mesh's vertices and makes it sway. SetLine fills the LineRenderer,
 * measures the line's length, picks a sway axis and pivot, and applies a width and material per
 * style. Start caches the local pose and uses the length to tile the texture, so SetLine must run
 * before Start for the tiling to match the mesh. FixedUpdate swings the object around the pivot
 * and tints the material by the day's light level.
 */
using UnityEngine;

public class Line : MonoBehaviour 
{
    private LineRenderer line;
    public bool wind = true;
    public Vector3 rotationAxis = Vector3.zero;
    public Vector3 rotationPoint = Vector3.zero;
    public float amplitude = 10.0f;//in angle
    public float period = 6.28f;//in time
    public float length = 0.0f;
    public bool random = true;

    private float time;
    public float phase = 0.0f;

    private Quaternion rotation0;
    private Vector3 position0;

    public void SetLine(MeshFilter meshFilter, string style)
    {       

        this.line = GetComponent<LineRenderer>();
        // Needs a mesh with at least one vertex, since the axis and pivot read the first and last
        // vertices.
        this.line.SetVertexCount(meshFilter.sharedMesh.vertices.Length);

        int i = 0;
        this.length = 0.0f;
        Vector3[] positions = meshFilter.sharedMesh.vertices;
        foreach(Vector3 v in positions) 
        {
            this.line.SetPosition(i, v);
            if(i>0) this.length+= Vector3.Distance(v,positions[i-1]);
            i++;
        }

        // The sway axis runs from the first to the last vertex. If that axis is nearly vertical in
        // world space (|y| > 0.9), it is replaced by world right, so the line swings sideways
        // instead of turning about its own length.
        this.rotationAxis = (positions[positions.Length-1]-positions[0]).normalized;
        if(Mathf.Abs(transform.TransformDirection(this.rotationAxis).y)>0.9f) 
            this.rotationAxis = transform.InverseTransformDirection(Vector3.right);
        this.rotationPoint = positions[0];

        if(style=="rope")
        {
            this.line.SetWidth(0.2f,0.2f);
            this.line.sharedMaterial = (Material) Resources.Load("Materials/rope");

        }else if(style=="thinRope")
        {
            this.line.SetWidth(0.1f,0.1f);
            this.line.sharedMaterial = (Material) Resources.Load("Materials/rope");
        }
        else if(style=="chain")
        {
            this.line.SetWidth(0.3f,0.3f);
            this.line.sharedMaterial = (Material) Resources.Load("Materials/chain");
        }
        else if(style=="liana"){
            this.line.SetWidth(0.15f,0.15f);
            this.line.sharedMaterial = (Material) Resources.Load("Materials/liana");
        }
        else if(style=="rail"){
            this.line.SetWidth(0.6f,0.6f);
            this.line.sharedMaterial = (Material) Resources.Load("Materials/rail");
            this.wind = false;
            this.length *= 0.5f;//wtf of tileMode ... 
 
            //collider
            MeshFilter collider0 = this.gameObject.AddComponent<MeshFilter>();
            collider0.sharedMesh = meshFilter.sharedMesh;
            this.gameObject.tag = "Path";
        }
        else{
            this.line.SetWidth(0.2f,0.2f);
            this.line.sharedMaterial = (Material) Resources.Load("Materials/rope");
        }
    }
    void Start () 
    {
        this.line = GetComponent<LineRenderer>();

        this.position0 = transform.localPosition;
        this.rotation0 = transform.localRotation;
        this.time = Time.time;

        if(this.random)
        {
            this.period = Random.Range(4f,8f);
        }
        // The texture repeats once per unit of length, so a 5-unit rope shows 5 tiles.
        this.line.material.mainTextureScale = new Vector2(this.length*1f, 1f);
	}

    void FixedUpdate () 
    {
        //wind
        if(this.wind && this.rotationAxis!=Vector3.zero) {
            // Restoring the cached pose before rotating keeps the swing absolute, instead of
            // adding each step's angle onto the last.
            transform.localRotation = this.rotation0;
            transform.localPosition = this.position0;

            this.time += Time.deltaTime;  
            Vector3 point = transform.TransformPoint(this.rotationPoint);
            Vector3 axis = transform.TransformDirection(this.rotationAxis);
            // The angle in degrees is amplitude·sin(time·period/(2π)+phase). With period 6.28 the
            // argument grows about 1 per second, so one swing cycle lasts about 6.3 s, and larger
            // period values swing faster.
            transform.RotateAround(point,axis,this.amplitude*Mathf.Sin(this.time/(2f*Mathf.PI)*this.period+this.phase));
        }

        //lighting
        this.line.material.color = Color.Lerp(Color.black,Color.white,DayManager.Get().globalLightPower);
        this.line.material.SetColor("_TintColor", Color.Lerp(Color.black,Color.white,DayManager.Get().globalLightPower));
	}
}
