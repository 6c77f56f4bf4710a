/*
 * Effect components are checked on objects built in code with no level loaded. The cases cover
 * water contact on a hero over a sea collider, short-lived effects that grow, fade and destroy
 * themselves, daylight values reaching the water shader, lines, rotators and followers, spawners,
 * particles under a zero time scale, trail fading by distance to the player, and foot IK. Each
 * test adds components, advances with Frames and asserts on transforms, emission rates, material
 * values and objects found under "dynamic".
 */
using UnityEngine;
using Xunit;

public class J24EffectsTests : GameTest
{
	/// <summary>
	/// The position is set before the parent; assigning transform.parent keeps the world position,
	/// so position stays a world position.
	/// </summary>
	static GameObject Make(string name, Vector3 position, Transform parent = null)
	{
		GameObject g = new GameObject(name);
		g.transform.position = position;
		g.transform.parent = parent;
		return g;
	}

	/// <summary>
	/// Compares with Vector3 == and puts both vectors in the failure message.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual) { Assert.True(expected == actual, expected + " != " + actual); }

	// The sea (water layer 4, surface at y 0) and a hero with WaterContact, ripples, run splashes and droplets.
	static WaterContact Bather(out ParticleSystem droplets)
	{
		GameObject sea = Make("sea", Vector3.zero);
		sea.layer = 4;
		sea.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);
		GameObject hero = Make("hero", new Vector3(5, 3, 7));
		// The hero is inactive while the droplets child is made and WaterContact is added and
		// given its prefabs, so its startup runs on SetActive(true) with all of them in place.
		hero.SetActive(false);
		droplets = Make("droplets", Vector3.zero, hero.transform).AddComponent<ParticleSystem>();
		WaterContact water = hero.AddComponent<WaterContact>();
		water.ripples = (GameObject)Resources.Load("Prefabs/Effects/waterTrail");
		water.runSplashes = (GameObject)Resources.Load("Prefabs/Effects/Particles/z");
		hero.SetActive(true);
		return water;
	}

	/// <summary>
	/// This throws if nothing is found at path.
	/// </summary>
	static float Rate(string path) { return GameObject.Find(path).particleSystem.emissionRate; }

	[Fact]
	public void HeroJumpingIntoTheSeaSplashesMakesRipplesAndDripsAfterwards()
	{
		ParticleSystem droplets;
		WaterContact water = Bather(out droplets);
		Frames(2);
		// Moving the hero from y 3 to y -1 puts it below the surface. The fast fall passed to
		// SetParams must give the full splash droplets and the splash sound.
		water.transform.position = new Vector3(5, -1, 7);
		water.SetParams(false, true, new Vector3(0, -5, 0), 1f);
		Frames(2);
		Assert.NotNull(GameObject.Find("dynamic/waterSplashDroplets(Clone)"));
		Assert.NotNull(GameObject.Find("dynamic/waterSplashSound(Clone)"));
		// Once the fall values are cleared, the ripple trail must sit at y 0.01, just above the
		// surface under the hero, and emit at 10.
		water.SetParams(false, false, Vector3.zero, 1f);
		Frames(2);
		Near(new Vector3(5, 0.01f, 7), GameObject.Find("dynamic/waterTrail(Clone)").transform.position);
		Assert.Equal(10f, Rate("dynamic/waterTrail(Clone)"), 3);

		// Back at y 3, out of the water, the trail must stop within 60 frames while the droplets
		// drip at 18 to 20. After 1200 more frames the dripping must have stopped.
		water.transform.position = new Vector3(5, 3, 7);
		Frames(60);
		Assert.Equal(0f, Rate("dynamic/waterTrail(Clone)"));
		Assert.InRange(droplets.emissionRate, 18f, 20f);
		Frames(1200);
		Assert.Equal(0f, droplets.emissionRate);
	}

	[Fact]
	public void WaterContactSplashesLittleOnASlowFallRunSplashesWhileWalkingAndDriesOnReinit()
	{
		ParticleSystem droplets;
		WaterContact water = Bather(out droplets);
		Frames(2);
		water.transform.position = new Vector3(5, -1, 7);
		// A fall at -2 with 0.5 must give only the little splash, while the run splashes (the z
		// clone) emit at 50 until the flags are cleared.
		water.SetParams(true, false, new Vector3(0, -2, 0), 0.5f);
		Frames(4);
		Assert.NotNull(GameObject.Find("dynamic/littleWaterSplashDroplets(Clone)"));
		Assert.Null(GameObject.Find("dynamic/waterSplashDroplets(Clone)"));
		Assert.Equal(50f, Rate("dynamic/z(Clone)"), 3);
		water.SetParams(false, false, Vector3.zero, 0.5f);
		Frames(2);
		Assert.Equal(0f, Rate("dynamic/z(Clone)"));

		water.transform.position = new Vector3(5, 3, 7);
		Frames(2);
		Assert.True(droplets.emissionRate > 19f);
		// Right after leaving the water the droplets emit above 19; ReinitDryTime must stop them
		// within two frames.
		water.ReinitDryTime();
		Frames(2);
		Assert.Equal(0f, droplets.emissionRate);
	}

	[Fact]
	public void RipplesSplashesImpactsAndDarkTrailsGrowFadeAndVanishOnTime()
	{
		GameObject ripple = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Effects/waterRipples"));
		GameObject splash = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Effects/waterSplash"));
		GameObject impact = Make("impact", Vector3.zero);
		impact.AddComponent<Impact>();
		GameObject trail = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Effects/darkTrail"));
		// A scale of 2 on the dark trail must show up as a trail width and particle size of 2.
		trail.GetComponent<DarkTrail>().scale = 2f;
		// After 60 frames all four effects are partway through. The ripple, splash and impact must
		// be gone 62 frames later (122 in all), the dark trail's emission and tint alpha must
		// reach 0 after 180 more, and the trail object itself must be gone after another 180.
		Frames(60);
		Near(new Vector3(1.5f, 0.5f, 1.5f), ripple.transform.localScale);
		Assert.Equal(0.5f, ripple.transform.Find("waterRipples").renderer.material.color.a, 2);
		Assert.True(splash);
		Near(new Vector3(4, 4, 4), impact.transform.localScale);
		Assert.Equal(2f, trail.GetComponent<TrailRenderer>().startWidth);
		Assert.Equal(2f, trail.particleSystem.startSize);
		Assert.Equal(10f, trail.particleSystem.emissionRate);
		Frames(62);
		Assert.False(ripple);
		Assert.False(splash);
		Assert.False(impact);
		Frames(180);
		Assert.Equal(0f, trail.particleSystem.emissionRate);
		Assert.Equal(0f, trail.GetComponent<TrailRenderer>().material.GetColor("_TintColor").a);
		Frames(180);
		Assert.False(trail);
	}

	[Fact]
	public void DaylightReachesTheWaterShaderAndTintsLinesWhileWindSwaysRopesButNotRails()
	{
		// The water and line components get a camera tagged MainCamera, and the day is set to 0.25
		// of its cycle before they run.
		Make("camera", Vector3.zero).tag = "MainCamera";
		DayManager.Get().normalizedTime = 0.25f;
		GameObject sea = Make("sea", Vector3.zero);
		sea.AddComponent<MeshRenderer>();
		sea.AddComponent<EnvironmentWater>();
		Line rope = Make("rope", Vector3.zero).AddComponent<Line>();
		rope.gameObject.AddComponent<LineRenderer>();
		Line rail = Make("rail", Vector3.zero).AddComponent<Line>();
		MeshFilter mesh = rail.gameObject.AddComponent<MeshFilter>();
		// The rail's mesh has the three vertices (0,0,0), (4,0,0) and (4,0,6). SetLine must tag
		// the rail Path and give it length 5, with the texture repeated 5 times along it.
		mesh.mesh.vertices = new Vector3[] { Vector3.zero, new Vector3(4, 0, 0), new Vector3(4, 0, 6) };
		rail.gameObject.AddComponent<LineRenderer>();
		rail.SetLine(mesh, "rail");
		// The rope gets the rail's rotation axis, yet after three frames only the rope must have
		// turned while the rail stays at identity.
		rope.rotationAxis = rail.rotationAxis;
		Frames(3);
		Material water = sea.renderer.material;
		// The third argument of Assert.Equal is the number of decimal places compared, so 0.5 here
		// accepts any value that rounds to 0.5 at one place.
		Assert.Equal(0.5f, water.GetFloat("_NightFactor"), 1);
		Assert.Equal(1f, water.GetFloat("_DawnFactor"), 2);
		Assert.Equal(0f, water.GetFloat("_DuskFactor"));
		Assert.Equal(0.4f, rope.renderer.material.color.r, 2);
		Assert.Equal("Path", rail.tag);
		Assert.Equal(5f, rail.length);
		Assert.Equal(new Vector2(5, 1), rail.renderer.material.mainTextureScale);
		Assert.True(Quaternion.identity == rail.transform.rotation);
		Assert.False(Quaternion.identity == rope.transform.rotation);
	}

	[Fact]
	public void SpinnersTrackersAndFollowersTurnAndMoveTheirObjects()
	{
		SimpleRotate rotor = Make("rotor", Vector3.zero).AddComponent<SimpleRotate>();
		// The rotor turns at 90 per second about x. After 60 frames its rotation must be about x
		// alone, at between 86 and 92.
		rotor.speed = 90f;
		rotor.axis = SimpleRotate.Axis.X;
		GameObject engine = Make("engine", Vector3.zero);
		Transform halo = Make("magnetiteEngineHalo", Vector3.zero, engine.transform).transform;
		// The halo, a child of the engine, must end at -90 about y with the engine's speed at
		// 0.25.
		engine.AddComponent<MagnetiteEngine>().speed = 0.25f;
		TrackTransform tracker = Make("tracker", Vector3.zero).AddComponent<TrackTransform>();
		tracker.target = Make("target", new Vector3(0, 0, 10)).transform;
		Camera main = Make("mainCamera", new Vector3(4, 5, 6)).AddComponent<Camera>();
		main.tag = "MainCamera";
		Camera other = Make("otherCamera", new Vector3(-8, 5, -9)).AddComponent<Camera>();
		GameObject sea = Make("seaPlane", new Vector3(0, -3, 0));
		sea.AddComponent<PlaneFollow>();
		GameObject box = Make("box", new Vector3(0, 5, 0));
		box.AddComponent<CharacterController>();
		box.AddComponent<debug>();
		Make("floor", Vector3.zero).AddComponent<BoxCollider>().size = new Vector3(10, 1, 10);
		Frames(60);
		Assert.True(Quaternion.Euler(rotor.transform.localRotation.eulerAngles.x, 0, 0) == rotor.transform.localRotation);
		Assert.InRange(rotor.transform.localRotation.eulerAngles.x, 86f, 92f);
		Assert.True(Quaternion.Euler(0, -90, 0) == halo.rotation);
		// After 60 frames the tracker's x must lie between 60 * 0.02 and 60 * 0.06, that is 1.2 to
		// 3.6, and it must face its target at z 10.
		Assert.InRange(tracker.transform.position.x, 60 * 0.02f, 60 * 0.06f);
		Assert.True(Vector3.Dot((tracker.target.position - tracker.transform.position).normalized, tracker.transform.forward) > 0.999f);
		// The sea plane takes the x and z of the main camera and keeps its own y of -3. With the
		// main camera disabled it follows the other camera instead, ending at (-8, -3, -9).
		Near(new Vector3(4, -3, 6), sea.transform.position);
		// The box, dropped from y 5 onto a floor whose top is at 0.5, must settle between 1.45 and
		// 1.55.
		Assert.InRange(box.transform.position.y, 1.45f, 1.55f);
		main.enabled = false;
		Frames(1);
		Near(new Vector3(-8, -3, -9), sea.transform.position);
	}

	[Fact]
	public void SpawnersScatterCurlsDressBonesByChanceAndShipsSmokeOnlyLow()
	{
		GameObject curl = Make("windCurl", Vector3.zero);
		// The clips string lists three animations, and each spawned curl must have one playing.
		Make("mesh", Vector3.zero, curl.transform).AddComponent<Animation>().clips = "windCurl1 5; windCurl2 5; windCurl3 5";
		GameObject wind = Make("wind", new Vector3(10, 0, 0));
		// The wind sits at x 10 with scale 2, so every spawned curl must lie between x 8 and 12.
		// With the tiny period, three frames must yield exactly three clones under the dynamic
		// transform.
		wind.transform.localScale = new Vector3(2, 1, 2);
		WindCurlGenerator generator = wind.AddComponent<WindCurlGenerator>();
		generator.windCurl = curl;
		generator.period = 0.0001f;
		GameObject hero = Make("hero", Vector3.zero);
		Transform hand = Make("hand", new Vector3(1, 1, 1), Make("arm", Vector3.zero, hero.transform).transform).transform;
		GameObject hat = Make("hat", Vector3.zero), cap = Make("cap", Vector3.zero);
		hat.SetActive(false);
		// Both items name the hand bone, with proba 1 for the hat and 0 for the cap. Only the hat
		// must end up under the hand, active and at the hand's position.
		hero.AddComponent<Accessory>().accessories = new Accessory.AccessoryItem[] {
			new Accessory.AccessoryItem { boneName = "hand", gameObject = hat, proba = 1f },
			new Accessory.AccessoryItem { boneName = "hand", gameObject = cap, proba = 0f } };
		// Both objects are named ship and start with smoke emission off. Only the one at y 0.5
		// must switch it on; the one at y 5 keeps it off.
		GameObject low = Make("ship", new Vector3(0, 0.5f, 0)), high = Make("ship", new Vector3(0, 5, 0));
		foreach (GameObject ship in new GameObject[] { low, high }) {
			Make("smoke", Vector3.zero, ship.transform).AddComponent<ParticleSystem>().enableEmission = false;
			ship.AddComponent<EarthShip>();
		}
		GameObject tuft = Make("tuft", Vector3.zero);
		// The tuft's x scale must end between 0.5 and 1.5.
		tuft.AddComponent<GrassTuftControl>();
		Frames(3);
		Assert.Equal(3, Utils.GetDynamicTransform().childCount);
		foreach (Transform t in Utils.GetDynamicTransform()) {
			Assert.InRange(t.position.x, 8f, 12f);
			Assert.True(t.GetComponentInChildren<Animation>().isPlaying);
		}
		Assert.Equal(1, hand.childCount);
		Assert.True(hand.GetChild(0).gameObject.activeSelf);
		Near(hand.position, hand.GetChild(0).position);
		Assert.True(low.GetComponentInChildren<ParticleSystem>().enableEmission);
		Assert.False(high.GetComponentInChildren<ParticleSystem>().enableEmission);
		Assert.InRange(tuft.transform.localScale.x, 0.5f, 1.5f);
	}

	[Fact]
	public void ParticlesRunInPausedTimeAndTrailsFadeAtTheMapEdge()
	{
		// With the time scale at 0, the particle time must still reach 1 after 61 frames. The
		// scale is restored to 1 before the trail part.
		Time.timeScale = 0f;
		ParticleSystem sparks = Make("sparks", Vector3.zero).AddComponent<ParticleSystem>();
		sparks.gameObject.AddComponent<TimeIndependentParticles>();
		Frames(61);
		Assert.Equal(1f, sparks.time, 3);
		Time.timeScale = 1f;

		// The player starts 1000 units away, and each trail starts at a tint alpha of 0.5.
		GameObject player = Make("hero", new Vector3(1000, 0, 0));
		player.tag = "Player";
		TrailFader lasting = Make("trail", Vector3.zero).AddComponent<TrailFader>(), temporary = Make("trail", Vector3.zero).AddComponent<TrailFader>();
		foreach (TrailFader fader in new TrailFader[] { lasting, temporary })
			fader.gameObject.AddComponent<TrailRenderer>().material.SetColor("_TintColor", new Color(1, 1, 1, 0.5f));
		lasting.alphaPostMultiply = true;
		temporary.temporaryTrail = true;
		Frames(10);
		// After 10 frames the temporary trail is at 0.375, three quarters of 0.5, and the
		// alpha-post-multiplied one is at half that, 0.1875.
		Assert.Equal(0.1875f, lasting.renderer.material.GetColor("_TintColor").a, 3);
		Assert.Equal(0.375f, temporary.renderer.material.GetColor("_TintColor").a, 3);
		// With the player brought to the trails, 600 frames must raise the lasting trail to
		// between 0.35 and 0.4 while the temporary one stays at 0.375.
		player.transform.position = Vector3.zero;
		Frames(600);
		Assert.InRange(lasting.renderer.material.GetColor("_TintColor").a, 0.35f, 0.4f);
		Assert.Equal(0.375f, temporary.renderer.material.GetColor("_TintColor").a, 3);
	}

	// Each frame the IK pass starts from the pose and lowers the feet by 0.5 with full weight (IK goals and weights are set only inside the IK pass).
	[Fact]
	public void IKPassLowersTheFeetFromTheAnimatedPoseEachFrame()
	{
		GameObject hero = Make("hero", new Vector3(2, 3, 4));
		Animator anim = hero.AddComponent<Animator>();
		hero.AddComponent<IKCorrect>();
		Frames(2);
		// Two frames after the hero is placed at y 3, the left foot goal is at 2.5. Once the hero
		// is moved to y 5, both feet must follow to 4.5 with full weight.
		Near(new Vector3(2, 2.5f, 4), anim.GetIKPosition(AvatarIKGoal.LeftFoot));
		hero.transform.position = new Vector3(2, 5, 4);
		Frames(30);
		Near(new Vector3(2, 4.5f, 4), anim.GetIKPosition(AvatarIKGoal.LeftFoot));
		Near(new Vector3(2, 4.5f, 4), anim.GetIKPosition(AvatarIKGoal.RightFoot));
		Assert.Equal(1f, anim.GetIKPositionWeight(AvatarIKGoal.LeftFoot));
		Assert.Equal(1f, anim.GetIKPositionWeight(AvatarIKGoal.RightFoot));
	}
}
