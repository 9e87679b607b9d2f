/*
 * Builds the whole spaceship map at runtime as one GameObject hierarchy, made from Unity primitive
 * cubes and procedural meshes fetched through a keyed mesh source. Build stores the palette, mesh
 * source and a fresh root in static fields, then lays down the ground, the rectangular rooms
 * (floor, walls cut around openings, light, emergency light, reflection probe), doors, signs and
 * per-room contents, and finally clears those fields. Every helper reads the static fields, so
 * helpers work only while Build is running. Room bounds are given in world metres, and door
 * positions are picked to sit exactly on the openings cut in the walls. Gameplay components such
 * as Door, TaskStation, SpawnPoint, BreakerPanel and MysteryPackageView are added here and wired
 * to the child objects they drive.
 */
using System.Collections.Generic;
using LastLie.Art;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Rendering;

namespace LastLie.Map
{
    /// <summary>
    /// Procedural build of the spaceship map: connected rooms, walls with doorway openings,
    /// a side corridor, machinery, task stations and props. Gameplay hooks are placed here too
    /// (doors, stations with world-space prompt markers, spawn points), along with wall screens,
    /// cables, pipes, vents, lamps and emergency lights.
    /// </summary>
    public static class MapLayoutBuilder
    {
        /// <summary>
        /// Public wall height in metres. Other heights follow from it: the emergency light sits at
        /// 2.6, reflection probes are 3.5 tall, the door barrier field is 2.4 tall, and the door
        /// blocker collider is centred at this height.
        /// </summary>
        public const float WallHeight = 2.4f;
        /// <summary>
        /// Walls are centred half a thickness inside the room bounds, so their outer face lies on
        /// the bound. East and west walls are also shortened by one thickness at each end so they
        /// don't overlap the north and south walls at the corners.
        /// </summary>
        const float WallThickness = 0.3f;
        /// <summary>
        /// Default gap width of an Opening. It is also the width of each door's blocker collider,
        /// barrier field and threshold, so a door fills exactly the gap cut for it.
        /// </summary>
        const float DoorWidth = 3f;

        /// <summary>
        /// Optional font for every TextMeshPro created here; when null, each text keeps
        /// TextMeshPro's default font. It is read while Build runs, so it must be set before the
        /// call.
        /// </summary>
        public static TMP_FontAsset LabelFont;

        /// <summary>
        /// Palette, mesh source and root are assigned at the start of Build and set back to null at
        /// its end; all helpers below read them in the meantime.
        /// </summary>
        static MapPalette _m;
        /// <summary>
        /// Delegate taking a cache key and a factory; M is the only caller and prefixes every key
        /// with "Map_".
        /// </summary>
        static CharacterBuilder.MeshSource _meshSource;
        static Transform _root;

        // ----------------------------------------------------------------- entry point

        public static GameObject Build(MapPalette palette, CharacterBuilder.MeshSource meshSource)
        {
            // These three assignments must come first, because every helper called below
            // dereferences _m, _meshSource or _root.
            _m = palette;
            _meshSource = meshSource;
            _root = new GameObject("Map").transform;
            // The root stays inactive while the hierarchy is assembled and is switched on only
            // after every room is filled. Components on the children therefore first become active
            // together, with all their references already wired.
            _root.gameObject.SetActive(false);

            // 90×90 m ground slab, 0.2 m thick, centred at y −0.45 so its top is at −0.35, below
            // the room floors at y 0; it keeps a collider.
            Box(_root, "Ground", new Vector3(0, -0.45f, 0), new Vector3(90, 0.2f, 90), _m.Ground, true);

            // north = +Z, east = +X
            Transform hall = Room("Main Hall", -7, 7, -7, 7, _m.FloorHall,
                new Color(0.85f, 0.92f, 1.0f),
                north: new[] { new Opening(0) }, south: new[] { new Opening(0) }, east: new[] { new Opening(0) }, west: new[] { new Opening(0) },
                lightIntensity: 4.4f);

            // Storage spans x −17..−7, z −5..5. Its east opening at z 0 meets the hall's west
            // opening. Its south opening centred on x −12.5 gives a gap of −14..−11, exactly the x
            // range of the side corridor below it.
            Transform storage = Room("Storage", -17, -7, -5, 5, _m.FloorStorage, new Color(1.0f, 0.86f, 0.66f),
                south: new[] { new Opening(-12.5f) }, east: new[] { new Opening(0) }, lightIntensity: 4.4f);
            // Generator Room, z 7..17, reached only through the hall's north opening.
            Transform generator = Room("Generator Room", -5, 5, 7, 17, _m.FloorGenerator, new Color(1.0f, 0.72f, 0.45f),
                south: new[] { new Opening(0) }, lightIntensity: 4.4f);
            // Control Room, x 7..17, reached only through the hall's west-facing side at x 7.
            Transform control = Room("Control Room", 7, 17, -5, 5, _m.FloorControl, new Color(0.6f, 0.78f, 1.0f),
                west: new[] { new Opening(0) }, lightIntensity: 4.4f);
            // The workshop's west opening centred on z −12.5 (gap −14..−11) lines up with the east
            // end of the side corridor's east piece.
            Transform workshop = Room("Workshop", -5, 5, -17, -7, _m.FloorWorkshop, new Color(0.82f, 1.0f, 0.88f),
                north: new[] { new Opening(0) }, west: new[] { new Opening(-12.5f) }, lightIntensity: 4.4f);
            // Open() gives a full-length opening, so those sides get no wall at all and the three
            // corridor pieces join into one L-shaped passage. With label off and light intensity
            // 0, these pieces get no floor text, room light, emergency light or reflection probe.
            Transform corridor = Room("Side Corridor", -14, -11, -11, -5, _m.FloorCorridor, Color.white,
                north: Open(), south: Open(), label: false, lightIntensity: 0);
            // Corner piece: open to the north (corridor) and east (east piece), walled on south
            // and west.
            Room("Side Corridor Corner", -14, -11, -14, -11, _m.FloorCorridor, Color.white, north: Open(), east: Open(), label: false, lightIntensity: 0);
            // East piece: open at both ends, walled north and south; its east end meets the
            // workshop's west opening.
            Room("Side Corridor East", -11, -5, -14, -11, _m.FloorCorridor, Color.white, east: Open(), west: Open(), label: false, lightIntensity: 0);

            // The corridor pieces carry no labels, so one floor label is laid on the east piece,
            // whose centre line is z −12.5.
            RoomLabel(_root, "SIDE CORRIDOR", new Vector3(-8.2f, 0.02f, -12.5f), 1.0f);

            // Doors: storage (hall west), generator (hall north), control (hall east),
            // workshop (hall south), and the two side corridor doors.
            DoorAt(0, "Storage Door", new Vector3(-7, 0, 0), false);
            // alongX is true for doors in walls that run along X (north/south walls). The false
            // ones are turned 90° so their leaves span the Z-running east/west walls.
            DoorAt(1, "Generator Door", new Vector3(0, 0, 7), true);
            DoorAt(2, "Control Door", new Vector3(7, 0, 0), false);
            DoorAt(3, "Workshop Door", new Vector3(0, 0, -7), true);
            // Placed at the centre of the storage room's south opening (x −12.5, z −5).
            DoorAt(4, "Corridor North Door", new Vector3(-12.5f, 0, -5), true);
            // Placed at the centre of the workshop's west opening (x −5, z −12.5).
            DoorAt(5, "Corridor East Door", new Vector3(-5, 0, -12.5f), false);

            // Room signage on the inward wall faces.
            Sign(_root, "STORAGE", new Vector3(-6.55f, 2.85f, 0), Quaternion.Euler(0, -90, 0));
            // Signs hang just inside the hall walls at y 2.85, above the 2.4 m wall cap. Each
            // rotation turns the text side (local −Z) toward the hall centre; for STORAGE, yaw −90
            // makes local −Z point along +X.
            Sign(_root, "GENERATOR", new Vector3(0, 2.85f, 6.55f), Quaternion.identity);
            Sign(_root, "CONTROL", new Vector3(6.55f, 2.85f, 0), Quaternion.Euler(0, 90, 0));
            Sign(_root, "WORKSHOP", new Vector3(0, 2.85f, -6.55f), Quaternion.Euler(0, 180, 0));

            // Every room node was created at the origin under the root, so the world coordinates
            // used inside the Build* methods are also their local coordinates.
            BuildHall(hall);
            BuildGenerator(generator);
            BuildStorage(storage);
            BuildControl(control);
            BuildWorkshop(workshop);
            BuildCorridor(corridor);
            BuildMysteryPackage();

            // Activating the finished root is the point where all added components first run.
            _root.gameObject.SetActive(true);
            var result = _root.gameObject;
            // Clearing the statics leaves the class holding no reference to this map, its palette
            // or the mesh source after it returns.
            _root = null; _m = null; _meshSource = null;
            return result;
        }

        // ----------------------------------------------------------------- rooms

        static void BuildHall(Transform hall)
        {
            // --- central assembly console ---
            var console = Group(hall, "Assembly Console");
            // Console body: a base cylinder with a teal rim torus and a thin top disc, both at the
            // base's 0.78 m top height.
            Part(console, "Base", RCyl(1.35f, 0.78f, 0.12f), _m.MetalDark);
            Part(console, "Rim", Torus(1.32f, 0.05f), _m.Teal, new Vector3(0, 0.78f, 0));
            Part(console, "Top", RCyl(1.22f, 0.04f, 0.02f), _m.MetalDark, new Vector3(0, 0.78f, 0));
            // Eight panels at 45° steps. Each offset is rotated with its panel, so every panel
            // sits 1.34 m out from the centre, facing outward.
            for (int i = 0; i < 8; i++)
            {
                float ang = i * 45f;
                var rot = Quaternion.Euler(0, ang, 0);
                Part(console, "Panel", RBox(new Vector3(0.6f, 0.45f, 0.06f), 0.03f), _m.WallPanel,
                    rot * new Vector3(0, 0.38f, 1.34f), rot);
                Part(console, "PanelLight", RBox(new Vector3(0.4f, 0.03f, 0.07f), 0.01f), _m.Teal,
                    rot * new Vector3(0, 0.52f, 1.35f), rot);
            }
            // One capsule covers the whole console. Radius 1.35 matches the base; height 3 centred
            // 0.4 m up spans y −1.1 to 1.9.
            var collider = console.gameObject.AddComponent<CapsuleCollider>();
            collider.radius = 1.35f; collider.height = 3f; collider.center = Vector3.up * 0.4f;

            // holo block (floating)
            var holo = Group(console, "Hologram", new Vector3(0, 1.75f, 0));
            // Hologram core floats 1.75 m above the console origin, set by the Hologram group's
            // offset.
            Part(holo, "Core", Sphere(0.32f), _m.Holo);
            // The ring and moon are grouped so the ring's Spinner turns them together, inside the
            // hologram group that has its own Spinner.
            var ringNode = Group(holo, "Ring");
            Part(ringNode, "Orbit", Torus(0.6f, 0.02f), _m.Teal, rot: Quaternion.Euler(70, 0, 0));
            Part(ringNode, "Moon", Sphere(0.07f), _m.Amber, new Vector3(0.6f, 0, 0));
            // Two nested spinners: the ring turns at 40°/s about Y within a parent turning at
            // −15°/s with bob enabled.
            ringNode.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0, 40, 0);
            var bob = holo.gameObject.AddComponent<Spinner>();
            bob.degreesPerSecond = new Vector3(0, -15, 0); bob.bob = true;
            Part(console, "Projector", RCyl(0.28f, 0.14f, 0.04f), _m.Metal, new Vector3(0, 0.82f, 0.55f));

            // emergency meeting bell
            var button = new GameObject("Emergency Button").transform;
            // Parenting with worldPositionStays false and then setting world position places the
            // button at (0, 0.9, 0) whatever the hall's transform.
            button.SetParent(hall, false);
            button.position = new Vector3(0, 0.9f, 0);
            // The EmergencyButton component sits on the parent node; the bell parts below are
            // purely visual children offset 0.55 m toward −Z.
            button.gameObject.AddComponent<EmergencyButton>();
            Part(button, "BellBase", RCyl(0.3f, 0.06f, 0.02f), _m.MetalDark, new Vector3(0, -0.08f, -0.55f));
            Part(button, "Bell", Sphere(0.2f), _m.Amber, new Vector3(0, -0.05f, -0.55f), scale: new Vector3(1f, 0.45f, 1f));
            Label(button, "MEETING BELL", new Vector3(0, 1.55f, -0.55f), 2.2f, new Color(1f, 0.82f, 0.45f));

            // floor ring
            Part(hall, "FloorRing", Torus(3.9f, 0.04f), _m.Teal, new Vector3(0, 0.005f, 0), scale: new Vector3(1, 0.15f, 1));

            // benches and planters on the diagonals
            for (int i = 0; i < 4; i++)
            {
                // Angles 45, 135, 225 and 315° put the benches and planters on the hall's four
                // diagonals.
                float ang = 45 + i * 90f;
                var dir = Quaternion.Euler(0, ang, 0);
                // Bench yaw is the diagonal plus 180°, so each bench lies across its diagonal,
                // facing the centre.
                Bench(hall, dir * new Vector3(0, 0, 4.9f), Quaternion.Euler(0, ang + 180, 0));
                // The planter goes further out on the same diagonal, at 6.6 × 0.92 ≈ 6.07 m,
                // behind the bench at 4.9 m.
                Planter(hall, dir * new Vector3(0, 0, 6.6f) * 0.92f);
            }

            // CRT wall screens (status readouts)
            WallScreen(hall, new Vector3(-4, 1.5f, 6.68f), Quaternion.Euler(0, 180, 0), new Vector2(2.4f, 1.2f));
            // Screens sit at z ±6.68, just in front of the walls' inner faces at ±6.7. Yaw 180 on
            // the north pair and identity on the south pair point each display's local +Z into the
            // hall.
            WallScreen(hall, new Vector3(4, 1.5f, 6.68f), Quaternion.Euler(0, 180, 0), new Vector2(2.4f, 1.2f));
            WallScreen(hall, new Vector3(-4, 1.5f, -6.68f), Quaternion.identity, new Vector2(2.4f, 1.2f));
            WallScreen(hall, new Vector3(4, 1.5f, -6.68f), Quaternion.identity, new Vector2(2.4f, 1.2f));

            // 8 player spawn points in a circle looking at the console
            for (int i = 0; i < 8; i++)
            {
                // Angle step is 45°. For i = 2: a = π/2, position (2.9, 0.05, 0), yaw 90 + 180 =
                // 270°, which looks along −X toward the console.
                float a = i * Mathf.PI * 2f / 8f;
                var sp = new GameObject($"Spawn {i}").AddComponent<SpawnPoint>();
                sp.transform.SetParent(hall, false);
                sp.transform.position = new Vector3(Mathf.Sin(a) * 2.9f, 0.05f, Mathf.Cos(a) * 2.9f);
                sp.transform.rotation = Quaternion.Euler(0, a * Mathf.Rad2Deg + 180f, 0);
                sp.kind = SpawnKind.Player;
                sp.order = i;
            }
        }

        /// <summary>
        /// Fills the generator room: the generator station with its spinning coils, coolant cables,
        /// pipes and risers, effects, beacons, cabinets, and the breaker panel bound to a
        /// BreakerPanel component.
        /// </summary>
        static void BuildGenerator(Transform room)
        {
            // Generator station.
            var st = Station(room, "generator", "Generator", new Vector3(0, 0, 13.5f));
            // Flat hazard disc of radius 1.9 m, raised 4 mm to sit just above the floor.
            Part(st, "Hazard", RCyl(1.9f, 0.012f, 0), _m.Hazard, new Vector3(0, 0.004f, 0));
            Part(st, "Base", RCyl(1.15f, 0.4f, 0.08f), _m.MetalDark);
            Part(st, "Core", RCyl(0.72f, 2.1f, 0.1f), _m.Metal, new Vector3(0, 0.35f, 0));
            Part(st, "Window", RCyl(0.74f, 0.7f, 0), _m.Holo, new Vector3(0, 1.0f, 0));
            Part(st, "Cap", Sphere(0.74f), _m.MetalDark, new Vector3(0, 2.45f, 0), scale: new Vector3(1, 0.35f, 1));
            // Two coils at y 0.85 and 1.85. Each is a torus with four clamps at 90° steps, and
            // they spin in opposite directions (50 and −35°/s).
            for (int i = 0; i < 2; i++)
            {
                var coil = Group(st, "Coil", new Vector3(0, 0.85f + i * 1.0f, 0));
                Part(coil, "Ring", Torus(0.86f, 0.06f), _m.Amber);
                for (int k = 0; k < 4; k++)
                {
                    float ang = k * 90f;
                    Part(coil, "Clamp", RBox(new Vector3(0.16f, 0.2f, 0.16f), 0.04f), _m.MetalDark,
                        Quaternion.Euler(0, ang, 0) * new Vector3(0.86f, 0, 0));
                }
                coil.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0, i == 0 ? 50 : -35, 0);
            }
            // Capsule of radius 1.15 matching the base; height 3 centred 1.2 m up covers y −0.3 to
            // 2.7, including the cap at 2.45.
            var collider = st.gameObject.AddComponent<CapsuleCollider>();
            collider.radius = 1.15f; collider.height = 3f; collider.center = Vector3.up * 1.2f;

            // Amber glow at the generator.
            PointLight(st, new Vector3(0, 1.4f, 0), new Color(1f, 0.65f, 0.30f), range: 5f, intensity: 1.6f);

            // Coolant plant: tubes along the walls, pipes, vents.
            Part(room, "Cable A", Tube(new[]
            {
                new Vector3(1.0f, 0.06f, 13.0f), new Vector3(2.6f, 0.06f, 12.2f),
                new Vector3(4.2f, 0.06f, 12.4f), new Vector3(4.65f, 0.6f, 12.4f)
            }, 0.07f), _m.Rubber);
            // Each cable is a tube through its own point list, running along the floor and rising
            // at the end toward a wall. Different point lists give different cache keys, so each
            // cable gets its own mesh.
            Part(room, "Cable B", Tube(new[]
            {
                new Vector3(-0.9f, 0.06f, 14.2f), new Vector3(-2.5f, 0.06f, 15.4f),
                new Vector3(-3.6f, 0.06f, 16.2f), new Vector3(-3.6f, 0.8f, 16.65f)
            }, 0.08f), _m.Rubber);
            Part(room, "Cable C", Tube(new[]
            {
                new Vector3(0.4f, 0.06f, 14.6f), new Vector3(1.4f, 0.06f, 16.0f),
                new Vector3(2.4f, 0.06f, 16.4f), new Vector3(2.6f, 1.2f, 16.65f)
            }, 0.06f), _m.Rubber);
            // Pipe runs along the north wall, risers along the east wall.
            for (int i = 0; i < 2; i++)
            {
                // Two pipe runs at y 0.7 and 1.9 along the inside of the north wall (z 16.5; the
                // wall's inner face is at 16.7). Flanges sit every 2 m from x −4 to 4, turned 90°
                // about Z to stand across the X-running pipe.
                float y = 0.7f + i * 1.2f;
                Part(room, "Pipe", Tube(new[] { new Vector3(-4.6f, y, 16.5f), new Vector3(4.6f, y, 16.5f) }, 0.09f, 10, 1), _m.Metal);
                // flanges
                for (int k = -2; k <= 2; k++)
                    Part(room, "Flange", Torus(0.11f, 0.03f), _m.MetalDark, new Vector3(k * 2f, y, 16.5f), rot: Quaternion.Euler(0, 0, 90));
            }
            // Three vertical risers, 2.3 m tall, along the east wall at x 4.55 and z 9.5, 10.9 and
            // 12.3.
            for (int i = 0; i < 3; i++)
                Part(room, "Riser", Tube(new[] { new Vector3(4.55f, 0, 9.5f + i * 1.4f), new Vector3(4.55f, 2.3f, 9.5f + i * 1.4f) }, 0.12f, 10, 1), _m.Metal);
            FxFactory.Sparks(room, new Vector3(4.4f, 1.9f, 12.3f), _m.Additive);
            FxFactory.Steam(room, new Vector3(-4.3f, 0.2f, 15.7f), _m.Smoke);
            Part(room, "Vent", RBox(new Vector3(0.6f, 0.06f, 0.6f), 0.02f), _m.MetalDark, new Vector3(-4.3f, 0.03f, 15.7f));
            // A pair of strobe beacons on the north wall.
            Beacon(room, new Vector3(-3.2f, 2.5f, 16.55f));
            // The two beacons mirror each other at x ±3.2, just under the north wall's cap.
            Beacon(room, new Vector3(3.2f, 2.5f, 16.55f));
            // cabinets along the west wall
            Cabinet(room, new Vector3(-4.25f, 0, 14.2f), Quaternion.Euler(0, 90, 0));
            // Second cabinet, 1.1 m further north than the first, with the same yaw so both face
            // the room.
            Cabinet(room, new Vector3(-4.25f, 0, 15.3f), Quaternion.Euler(0, 90, 0));

            // Breaker panel against the west wall.
            var breaker = new GameObject("Breaker Panel").transform;
            breaker.SetParent(room, false);
            // The panel node is set in world space. Its box offset of −0.95 puts the box centre at
            // x −4.55, so the 0.3 m box spans −4.7..−4.4, flush with the west wall's inner face at
            // −4.7.
            breaker.position = new Vector3(-3.6f, 0, 10.5f);
            var bp = breaker.gameObject.AddComponent<BreakerPanel>();
            Part(breaker, "Box", RBox(new Vector3(WallThickness, 1.2f, 1.3f), 0.05f), _m.WallDark, new Vector3(-0.95f, 1.2f, 0));
            Part(breaker, "Stripe", RBox(new Vector3(0.02f, 0.16f, 1.2f), 0.01f), _m.Hazard, new Vector3(-0.79f, 1.68f, 0));
            // Four levers spaced 0.28 m apart in z (−0.42 to 0.42), each tilted 20° about Z.
            for (int i = 0; i < 4; i++)
                Part(breaker, "Lever", RBox(new Vector3(0.12f, 0.24f, 0.06f), 0.02f), _m.Metal,
                    new Vector3(-0.75f, 1.2f, -0.42f + i * 0.28f), rot: Quaternion.Euler(0, 0, 20));
            var alarm = Group(breaker, "Alarm", new Vector3(-0.85f, 2.05f, 0));
            Part(alarm, "Bulb", Sphere(0.14f), _m.Red);
            FxFactory.Electric(alarm, new Vector3(0.2f, -0.7f, 0), _m.Additive);
            // The alarm group starts hidden; BreakerPanel receives it through alarmLight.
            alarm.gameObject.SetActive(false);
            bp.alarmLight = alarm.gameObject;
            Label(breaker, "BREAKER", new Vector3(-0.4f, 2.6f, 0), 2.0f, new Color(1f, 0.85f, 0.45f));
        }

        /// <summary>
        /// Fills storage with shelving, a container, crates, barrels and a pallet, plus two
        /// stations: battery_1 with a charging dock and package_pickup with its plinth and package.
        /// </summary>
        static void BuildStorage(Transform room)
        {
            // shelving along the west wall
            Shelving(room, new Vector3(-16.25f, 0, 0.4f), Quaternion.Euler(0, 90, 0), 2.6f, 11);
            // shelving along the south side
            Shelving(room, new Vector3(-9.6f, 0, -4.35f), Quaternion.identity, WallHeight, 23);
            // container near the east wall
            Container(room, new Vector3(-9.9f, 0, 3.6f));
            // crates stack
            Crates(room, new Vector3(-15.8f, 0, 3.9f));
            // barrels
            Barrel(room, new Vector3(-16.2f, 0, -4.1f));
            // Three barrels clustered in the south-west corner, each with its own capsule
            // collider.
            Barrel(room, new Vector3(-15.4f, 0, -4.3f));
            Barrel(room, new Vector3(-16.3f, 0, -3.2f));
            // loaded pallets
            Pallet(room, new Vector3(-11.8f, 0, -0.6f));

            // battery charging station
            var station1 = Station(room, "battery_1", "Battery", new Vector3(-12.5f, 0, 3.6f));
            // ChargingDock adds its visuals and box collider directly onto the station node, so
            // the station's own transform carries the collider.
            ChargingDock(station1);
            // package pickup
            var pickup = Station(room, "package_pickup", "Package", new Vector3(-14.5f, 0, -2.5f));
            // The plinth is 0.3 m tall, and the package rests on it with its centre at 0.58 m.
            Part(pickup, "Plinth", RBox(new Vector3(1f, 0.3f, 1f), 0.05f), _m.MetalDark, new Vector3(0, 0.15f, 0));
            Part(pickup, "Package", RBox(new Vector3(0.7f, 0.55f, 0.7f), 0.05f), _m.Cardboard, new Vector3(0, 0.58f, 0));
            Part(pickup, "Tape", RBox(new Vector3(0.72f, 0.04f, 0.16f), 0.01f), _m.Teal, new Vector3(0, 0.86f, 0));
            // A 1 m cube collider centred on the station origin.
            pickup.gameObject.AddComponent<BoxCollider>().size = new Vector3(1, 1, 1);
        }

        /// <summary>
        /// Fills the control room: a terminal station made of three angled monitor desks, an
        /// operator chair, server racks, a wall screen, two consoles with chairs, the battery_2
        /// dock and a blue local light.
        /// </summary>
        static void BuildControl(Transform room)
        {
            // main console: three monitor desks facing the room's centre (toward -X)
            var st = Station(room, "terminal", "Terminal", new Vector3(14.6f, 0, 0.5f));
            // Desks fan around the station over −28°, 0° and +28°. For i = 1, the offset is yaw
            // 28° applied to (1, 0, 0) = (0.883, 0, −0.469), and the desk yaw is 118°. Desk, body
            // and monitor share that rotation so each faces back toward the station origin.
            for (int i = -1; i <= 1; i++)
            {
                var rot = Quaternion.Euler(0, 90 + i * 28f, 0);
                var pos = Quaternion.Euler(0, i * 28f, 0) * new Vector3(1.0f, 0, 0);
                Part(st, "Desk", RBox(new Vector3(1.2f, 0.12f, 0.7f), 0.04f), _m.WallPanel, pos + Vector3.up * 0.86f, rot);
                Part(st, "DeskBody", RBox(new Vector3(1.1f, 0.8f, 0.5f), 0.05f), _m.MetalDark,
                    pos + Vector3.up * 0.4f + rot * new Vector3(0, 0, 0.08f), rot);
                // Each monitor sits 1.35 m up, pushed 0.2 m along its desk's local Z, and pitched
                // −10° on top of the desk rotation.
                var screen = Part(st, "Monitor", RBox(new Vector3(0.9f, 0.55f, 0.06f), 0.03f), _m.Screen,
                    pos + Vector3.up * 1.35f + rot * new Vector3(0, 0, 0.20f), rot * Quaternion.Euler(-10, 0, 0));
                screen.gameObject.AddComponent<ScrollingTexture>();
            }
            // One box collider for the whole fan: 0.9 deep, 2.8 wide, centred 1.1 m out on +X,
            // where the three desks stand.
            var sc = st.gameObject.AddComponent<BoxCollider>();
            sc.center = new Vector3(1.1f, 0.5f, 0); sc.size = new Vector3(0.9f, 1f, 2.8f);

            // operator chair at the desks
            Chair(room, new Vector3(13.6f, 0, 1.6f), 120f);

            // server racks along the north wall
            for (int i = 0; i < 4; i++)
            {
                // Four racks 1 m apart along x 8.6–11.6, at z 4.3 near the north wall; their LEDs
                // face −Z, into the room.
                var pos = new Vector3(8.6f + i * 1.0f, 0, 4.3f);
                ServerRack(room, pos);
            }

            // wall screen on the east wall
            WallScreen(room, new Vector3(16.68f, 1.75f, -2.6f), Quaternion.Euler(0, -90, 0), new Vector2(3f, 1.3f));

            // consoles with operator chairs
            for (int i = 0; i < 2; i++)
            {
                // Two consoles at x 9.3 and 11.9 near the south wall. Each gets a box collider
                // from its mesh bounds, a screen pitched 15°, and a chair 1.1 m further north
                // turned 180°.
                var pos = new Vector3(9.3f + i * 2.6f, 0, -4.2f);
                Part(room, "Console", RBox(new Vector3(2.1f, 0.85f, 0.7f), 0.06f), _m.MetalDark, pos + Vector3.up * 0.42f, collider: true);
                var cs = Part(room, "ConsoleScreen", RBox(new Vector3(1.8f, 0.45f, 0.05f), 0.02f), _m.Screen,
                    pos + new Vector3(0, 1.15f, 0.12f), Quaternion.Euler(15, 0, 0));
                // This screen uses a slower vertical scroll (0.05) than the default set by
                // ScrollingTexture.
                cs.gameObject.AddComponent<ScrollingTexture>().speed = new Vector2(0, 0.05f);
                Chair(room, pos + new Vector3(0, 0, 1.1f), 180f);
            }

            // charging station
            var station2 = Station(room, "battery_2", "Battery", new Vector3(15f, 0, -3.6f));
            // Same dock build as the other battery stations, so battery_1/2/3 look and collide
            // alike.
            ChargingDock(station2);

            // Blue fill light over the terminal, added on top of the room's general light.
            PointLight(room, new Vector3(14.5f, 1.8f, 0.5f), new Color(0.35f, 0.65f, 1f), range: 4f, intensity: 1.2f);
        }

        /// <summary>
        /// Fills the workshop with the scanner arch and its bobbing beam, the package drop-off
        /// chute, the battery_3 dock, two workbenches, a pegboard, a robot arm and three tool bins.
        /// The bins are two cardboard bins stacked at (4.1, 0.2 and 0.6, −16.35), plus a red one
        /// moved 0.7 m west to x 3.4.
        /// </summary>
        static void BuildWorkshop(Transform room)
        {
            // Scanner arch.
            var sc = Station(room, "scanner", "Scanner", new Vector3(-2.5f, 0, -14));
            // Scanner floor pad with a teal ring 0.1 m up, sitting on the pad's top.
            Part(sc, "Pad", RCyl(0.85f, 0.1f, 0.03f), _m.Metal);
            Part(sc, "PadRing", Torus(0.78f, 0.035f), _m.Teal, new Vector3(0, 0.1f, 0));
            // Only the two posts collide; the pad, arch and beam can be walked under or through
            // between x −1 and 1.
            Part(sc, "PostL", RBox(new Vector3(0.18f, 2.3f, 0.3f), 0.05f), _m.MetalDark, new Vector3(-1, 1.15f, 0), collider: true);
            Part(sc, "PostR", RBox(new Vector3(0.18f, 2.3f, 0.3f), 0.05f), _m.MetalDark, new Vector3(1, 1.15f, 0), collider: true);
            Part(sc, "Arch", RBox(new Vector3(2.2f, 0.2f, 0.32f), 0.06f), _m.MetalDark, new Vector3(0, 2.35f, 0));
            // raised scan beam plane
            var beam = Group(sc, "Beam", new Vector3(0, 1.1f, 0));
            Part(beam, "Plane", RBox(new Vector3(1.8f, 0.03f, 0.2f), 0.01f), _m.Holo);
            // Zero rotation speed, so the Spinner only bobs the beam, with bob height 0.8.
            var bs = beam.gameObject.AddComponent<Spinner>();
            bs.degreesPerSecond = Vector3.zero; bs.bob = true; bs.bobHeight = 0.8f;

            // Package drop-off chute.
            var dropOff = Station(room, "package_drop", "Drop-off", new Vector3(2.8f, 0, -14.6f));
            // The chute sits 0.95 m behind the station origin (−Z) and gets a collider; the mouth
            // and light are set on its station-facing side.
            Part(dropOff, "Chute", RBox(new Vector3(1.5f, 1.3f, 0.9f), 0.08f), _m.MetalDark, new Vector3(0, 0.65f, -0.95f), collider: true);
            Part(dropOff, "Mouth", RBox(new Vector3(1.0f, 0.35f, 0.06f), 0.04f), _m.Rubber, new Vector3(0, 1.0f, -0.5f));
            Part(dropOff, "Light", RBox(new Vector3(1.0f, 0.05f, 0.05f), 0.015f), _m.Amber, new Vector3(0, 1.22f, -0.47f));

            // charging station
            var station3 = Station(room, "battery_3", "Battery", new Vector3(3.6f, 0, -9.6f));
            // Third charging dock, near the workshop's north-east corner.
            ChargingDock(station3);

            // work benches with tools
            Workbench(room, new Vector3(4.25f, 0, -12.4f), Quaternion.Euler(0, 90, 0));
            // Second bench along the north side with no yaw; the first is turned 90° to run along
            // the east wall.
            Workbench(room, new Vector3(-3.6f, 0, -9), Quaternion.identity);

            // pegboard on the north wall
            Pegboard(room, new Vector3(-3, 1.5f, -7.33f));
            // robot arm loading area
            RobotArm(room, new Vector3(-4, 0, -16));
            // small tool bins
            for (int i = 0; i < 3; i++)
                Part(room, "Bin", RBox(new Vector3(0.6f, 0.4f, 0.45f), 0.04f), i == 1 ? _m.ToolRed : _m.Cardboard,
                    new Vector3(4.1f, 0.2f + (i == 2 ? 0.4f : 0), -16.35f + (i == 1 ? 0 : 0)) + new Vector3(i == 1 ? -0.7f : 0, 0, 0), collider: true);
        }

        /// <summary>
        /// Builds the light-panel station, conduits, lamps and exit sign for the side corridor. The
        /// corridor pieces were created without room lights, so the lamps here are their only
        /// lighting.
        /// </summary>
        static void BuildCorridor(Transform corridor)
        {
            // This point lies in the corridor's east piece; it is parented to the first piece, but
            // since all room nodes sit at the origin its world position is unchanged.
            var pos = new Vector3(-8, 0, -12.6f);
            var st = Station(corridor, "lights_panel", "Light Panel", pos);
            // The panel is 1.13 m behind the station, at z −13.73, against the inner face (−13.7)
            // of the east piece's south wall.
            Part(st, "Panel", RBox(new Vector3(1.3f, 1.1f, 0.14f), 0.04f), _m.WallDark, new Vector3(0, 1.25f, -1.13f));
            var scr = Part(st, "Display", RBox(new Vector3(1f, 0.5f, 0.03f), 0.015f), _m.Screen, new Vector3(0, 1.4f, -1.05f));
            scr.gameObject.AddComponent<ScrollingTexture>();
            // A three-point amber tube standing for loose wiring, running from the panel down
            // toward the floor.
            Part(st, "Wires", Tube(new[] { new Vector3(-0.5f, 0.7f, -1.1f), new Vector3(-0.3f, 0.3f, -1.1f), new Vector3(0.2f, 0.05f, -1.15f) }, 0.025f), _m.Amber);

            // Conduit along corridor's inner side.
            Part(_root, "Corridor Pipe", Tube(new[]
            {
                new Vector3(-13.55f, 2.0f, -5.3f), new Vector3(-13.55f, 2.0f, -13.55f), new Vector3(-5.3f, 2.0f, -13.55f)
            }, 0.08f, 10, 2), _m.Metal);
            // Both conduits follow the inner corner of the L through the north and corner pieces
            // into the east piece, so they hang from the map root rather than from one room. The
            // second is thinner, 5 cm lower, and 5 cm further out.
            Part(_root, "Corridor Pipe 2", Tube(new[]
            {
                new Vector3(-13.6f, 1.75f, -5.3f), new Vector3(-13.6f, 1.75f, -13.6f), new Vector3(-5.3f, 1.75f, -13.6f)
            }, 0.05f, 8, 2), _m.Amber);
            // A ceiling lamp with a flickering light underneath it.
            var cl = Group(_root, "Corridor Lamp", new Vector3(-12.5f, 2.3f, -8f));
            // Lamp housing hangs at 2.3 m over the north piece, with the teal tube just below it.
            Part(cl, "Housing", RBox(new Vector3(0.6f, 0.12f, 0.3f), 0.04f), _m.MetalDark);
            Part(cl, "Tube", RBox(new Vector3(0.5f, 0.04f, 0.18f), 0.02f), _m.Teal, new Vector3(0, -0.07f, 0));
            // The point light sits 0.3 m under the housing, and FlickerLight is attached to this
            // light's object.
            var pl = PointLight(cl, new Vector3(0, -0.3f, 0), new Color(0.75f, 0.6f, 1f), range: 8f, intensity: 2.6f);
            pl.gameObject.AddComponent<FlickerLight>();
            // Steady second light over the east piece, parented to the root.
            PointLight(_root, new Vector3(-8.5f, 2.6f, -12.5f), new Color(0.7f, 0.6f, 1f), range: 7f, intensity: 2.2f);

            // directional arrow near the workshop
            Sign(_root, "EXIT  →  WORKSHOP", new Vector3(-9.5f, 2.85f, -13.6f), Quaternion.Euler(0, 180, 0));
        }

        /// <summary>
        /// Creates the mystery package object and its hidden visual, then places six package spawn
        /// points across the map.
        /// </summary>
        static void BuildMysteryPackage()
        {
            // The package node stays at the root's origin; only its hidden visual is wired to
            // MysteryPackageView.
            var pkg = new GameObject("Mystery Package").transform;
            pkg.SetParent(_root, false);
            var view = pkg.gameObject.AddComponent<MysteryPackageView>();
            var visual = new GameObject("Visual").transform;
            visual.SetParent(pkg, false);
            Part(visual, "Box", RBox(new Vector3(0.75f, 0.75f, 0.75f), 0.1f), _m.WallDark);
            foreach (var dir in new[] { Vector3.right, Vector3.forward })
                Part(visual, "Band", RBox(dir == Vector3.right ? new Vector3(0.8f, 0.8f, 0.12f) : new Vector3(0.12f, 0.8f, 0.8f), 0.04f), _m.Teal);
            Label(visual, "?", new Vector3(0, 0.95f, 0), 5f, new Color(0.5f, 1f, 0.95f));
            // The visual starts hidden and is handed to the view through view.visual.
            visual.gameObject.SetActive(false);
            view.visual = visual.gameObject;

            // Package spawn spots
            var spots = new[]
            {
                new Vector3(-12, 0, 0), new Vector3(12, 0, 2.5f), new Vector3(-2.5f, 0, 10), new Vector3(1.5f, 0, -11),
                new Vector3(-12.5f, 0, -8.0f), new Vector3(5.5f, 0, 2.5f)
            };
            // Six spots, one each in storage, control room, generator room, workshop and corridor,
            // plus one more in the hall. Each is tagged SpawnKind.Package and numbered by its
            // index in the array.
            for (int i = 0; i < spots.Length; i++)
            {
                var sp = new GameObject($"Package Spot {i}").AddComponent<SpawnPoint>();
                sp.transform.SetParent(_root, false);
                sp.transform.position = spots[i];
                sp.kind = SpawnKind.Package;
                sp.order = i;
            }
        }

        // ----------------------------------------------------------------- building blocks

        struct Opening
        {
            /// <summary>
            /// Center is a world coordinate along the wall's running axis: x for north and south
            /// walls, z for east and west walls.
            /// </summary>
            public float Center; public float Width;
            /// <summary>
            /// Width defaults to DoorWidth, so new Opening(0) cuts the gap −1.5..1.5.
            /// </summary>
            public Opening(float center, float width = DoorWidth) { Center = center; Width = width; }
        }

        /// <summary>
        /// Width 999 is over WallLine's 900 threshold, so any side given Open() gets no wall at
        /// all.
        /// </summary>
        static Opening[] Open() { return new[] { new Opening(0, 999) }; }

        /// <summary>
        /// Creates one rectangular room from world bounds: a floor with collider, four walls cut
        /// around the openings, an optional floor label, and, when lightIntensity &gt; 0, a point
        /// light, emergency light and baked reflection probe. It returns the room node, parented to
        /// the root at the origin.
        /// </summary>
        static Transform Room(string name, float xMin, float xMax, float zMin, float zMax, Material floor,
            Color lightColor, Opening[] north = null, Opening[] south = null, Opening[] east = null, Opening[] west = null,
            bool label = true, float lightIntensity = 4.4f)
        {
            var r = new GameObject(name).transform;
            r.SetParent(_root, false);
            // For the Main Hall (−7..7, −7..7): centre (0, 0), size 14 × 14.
            float cx = (xMin + xMax) / 2f, cz = (zMin + zMax) / 2f;
            float sx = xMax - xMin, sz = zMax - zMin;

            // Floor meshes are cached by size, so rooms of the same footprint share one mesh.
            var floorR = Part(r, "Floor", M($"floor_{sx}x{sz}", () => FloorMesh(sx, sz)), floor, new Vector3(cx, 0, cz));
            var fc = floorR.gameObject.AddComponent<BoxCollider>();
            // The collider is 0.2 m thick and centred 0.1 m down, so its top face is exactly the
            // floor surface at y 0.
            fc.size = new Vector3(sx, 0.2f, sz);
            fc.center = new Vector3(0, -0.1f, 0);
            // Floors neither cast shadows nor move, so shadow casting is off and the object is
            // marked static.
            floorR.shadowCastingMode = ShadowCastingMode.Off;
            floorR.gameObject.isStatic = true;

            float th = WallThickness;
            // North and south walls run the full x range; east and west walls stop one thickness
            // short of each corner.
            WallLine(r, true, zMax - th / 2f, xMin, xMax, north, -1);
            WallLine(r, true, zMin + th / 2f, xMin, xMax, south, 1);
            WallLine(r, false, xMax - th / 2f, zMin + th, zMax - th, east, -1);
            WallLine(r, false, xMin + th / 2f, zMin + th, zMax - th, west, 1);

            // The label is laid on the floor 22% of the depth south of centre. Its size is 7.5% of
            // the shorter side; the hall gets 14 × 0.075 = 1.05, which RoomLabel turns into font
            // size 10.5.
            if (label) RoomLabel(r, name.ToUpperInvariant(), new Vector3(cx, 0.02f, cz - sz * 0.22f), Mathf.Min(sx, sz) * 0.075f);
            if (lightIntensity > 0)
            {
                // Light range is 1.15 × the longer side; for the 14 m hall that gives 16.1 m.
                PointLight(r, new Vector3(cx, 4.2f, cz), lightColor, range: Mathf.Max(sx, sz) * 1.15f, intensity: lightIntensity);
                // The emergency light sits 0.2 m above the wall top, at 2.6 m.
                EmergencyBeacon(r, new Vector3(cx, WallHeight + 0.2f, cz));
                // Reflection probe for room
                var probe = new GameObject(name + " Probe").AddComponent<ReflectionProbe>();
                probe.transform.SetParent(r, false);
                probe.transform.position = new Vector3(cx, 1.4f, cz);
                // The probe covers the room footprint and 3.5 m of height, centred 1.4 m up; box
                // projection matches reflections to that box.
                probe.size = new Vector3(sx, WallHeight + 1.1f, sz);
                probe.boxProjection = true; probe.mode = ReflectionProbeMode.Baked;
                probe.resolution = 64; probe.intensity = 0.8f;
            }
            return r;
        }

        /// <summary>Floor slab with UVs in world meters so the grid pattern is continuous across rooms.</summary>
        static Mesh FloorMesh(float sx, float sz)
        {
            // Four corners of a flat quad centred on the node, at y 0.
            var m = new Mesh { name = "Floor" };
            m.vertices = new[] { new Vector3(-sx / 2, 0, -sz / 2), new Vector3(-sx / 2, 0, sz / 2), new Vector3(sx / 2, 0, sz / 2), new Vector3(sx / 2, 0, -sz / 2) };
            // UVs run to half the size in metres, so one UV unit covers 2 m; the 14 m hall spans
            // 0..7.
            m.uv = new[] { new Vector2(0, 0), new Vector2(0, sz / 2), new Vector2(sx / 2, sz / 2), new Vector2(sx / 2, 0) };
            m.normals = new[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
            // Triangles (0,1,2) and (0,2,3) are clockwise seen from above, Unity's front-face
            // order, so the quad faces up.
            m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateBounds(); m.RecalculateTangents();
            return m;
        }

        /// <summary>Walls along one line with gaps for the openings; a full-length opening leaves
        /// the line without any wall.</summary>
        static void WallLine(Transform parent, bool alongX, float fixedCoord, float from, float to, Opening[] openings, int inward)
        {
            // Each gap is a start/end pair along the wall axis.
            var gaps = new List<(float a, float b)>();
            if (openings != null) foreach (var o in openings)
                {
                    // Returning here skips even the segments between other openings, so one
                    // full-length opening removes the entire wall line.
                    if (o.Width >= 900) return; // open passage along the whole corridor
                    gaps.Add((o.Center - o.Width / 2, o.Center + o.Width / 2));
                }
            // Sorting by gap start lets the cursor sweep the line once from `from` toward `to`.
            gaps.Sort((x, y) => x.a.CompareTo(y.a));
            float cursor = from;
            foreach (var g in gaps)
            {
                // Builds the stretch from the cursor to the next gap. For the hall's north wall
                // (−7..7, gap −1.5..1.5), this gives −7..−1.5, and the last call below gives
                // 1.5..7. Negative or tiny lengths are dropped by WallSegment.
                WallSegment(parent, alongX, fixedCoord, cursor, Mathf.Min(g.a, to), inward);
                // Max keeps the cursor from moving backward when gaps overlap or nest.
                cursor = Mathf.Max(cursor, g.b);
            }
            WallSegment(parent, alongX, fixedCoord, cursor, to, inward);
        }

        /// <summary>
        /// Target spacing in metres between pilasters along a wall.
        /// </summary>
        const float PanelSegLen = 3f;

        /// <summary>
        /// Builds one straight wall stretch from a to b: a colliding, shadow-casting body with a
        /// darker base, cap and teal stripe, plus evenly spaced pilasters. Everything is marked
        /// static.
        /// </summary>
        static void WallSegment(Transform parent, bool alongX, float fixedCoord, float a, float b, int inward)
        {
            // The two local functions map "along, height, across" onto x/z, depending on which
            // axis the wall runs along.
            Vector3 At(float along, float y) => alongX ? new Vector3(along, y, fixedCoord) : new Vector3(fixedCoord, y, along);
            Vector3 Size(float along, float y, float across) => alongX ? new Vector3(along, y, across) : new Vector3(across, y, along);

            float len = b - a;
            // Stretches under 5 cm, including the negative lengths produced when a gap starts at
            // or before the cursor, create nothing.
            if (len < 0.05f) return;
            float mid = (a + b) / 2f;
            var node = new GameObject("Wall").transform;
            node.SetParent(parent, false);

            // Panel body with base, cap and a light stripe.
            Box(node, "Body", At(mid, WallHeight / 2f), Size(len, WallHeight, WallThickness), _m.WallPanel, true);
            // Base, cap and stripe are 0.05, 0.07 and 0.02 m thicker than the body so they stand
            // out from it; only the body has a collider.
            Box(node, "Base", At(mid, 0.08f), Size(len, 0.16f, WallThickness + 0.05f), _m.WallDark, false);
            Box(node, "Cap", At(mid, WallHeight + 0.04f), Size(len, 0.08f, WallThickness + 0.07f), _m.WallDark, false);
            Box(node, "Stripe", At(mid, 1.55f), Size(len, 0.035f, WallThickness + 0.02f), _m.Teal, false);
            // Pilasters between panel bays: ≈ every 3 m along the wall.
            int pil = Mathf.FloorToInt(len / PanelSegLen);
            // A 10 m wall gives floor(10/3) = 3 pilasters at a + 2.5, 5 and 7.5. A 5.5 m stretch
            // gives one, at its midpoint. Stretches shorter than 3 m get none.
            for (int i = 1; i <= pil; i++)
            {
                float pos = a + len * i / (pil + 1);
                Part(node, "Pilaster", RBox(Size(0.26f, WallHeight, WallThickness + 0.14f), 0.05f),
                    _m.WallDark, At(pos, WallHeight / 2));
            }
            node.gameObject.isStatic = true;
            // The direct children of the wall node are also marked static.
            foreach (Transform c in node) c.gameObject.isStatic = true;
        }

        /// <summary>
        /// Builds one sliding door at a world position and fills in a Door component: id, name,
        /// leaf transforms, open/closed offsets, a disabled blocker collider, status light
        /// renderers and a hidden LOCKED barrier.
        /// </summary>
        static void DoorAt(int id, string name, Vector3 pos, bool alongX)
        {
            var d = new GameObject(name);
            d.transform.SetParent(_root, false);
            d.transform.position = pos;
            // Doors in walls running along Z turn 90° so local X runs along the wall. leafAxis,
            // post offsets and the blocker width are all given in that local frame.
            if (!alongX) d.transform.rotation = Quaternion.Euler(0, 90, 0);

            var door = d.AddComponent<Door>();
            door.doorId = id; door.displayName = name;
            door.leafAxis = Vector3.right;

            // blocking collider for the closed state, off by default
            var blocker = d.AddComponent<BoxCollider>();
            // The blocker matches the 3 m doorway and is 4.8 m tall. Centred at WallHeight, it
            // spans y 0..4.8 and is 0.9 m deep.
            blocker.size = new Vector3(DoorWidth, 4.8f, 0.9f);
            blocker.center = Vector3.up * WallHeight;
            // The blocker starts disabled, and the Door receives it through door.blocker.
            blocker.enabled = false;
            door.blocker = blocker;

            // --- door frame ---
            float r = DoorWidth / 2f;
            // Posts stand at ±(1.5 + 0.08) = ±1.58, just outside the doorway edges.
            Part(d.transform, "PostA", RBox(new Vector3(0.24f, 2.5f, 0.72f), 0.05f), _m.WallDark, new Vector3(-r - 0.08f, 1.25f, 0));
            Part(d.transform, "PostB", RBox(new Vector3(0.24f, 2.5f, 0.72f), 0.05f), _m.WallDark, new Vector3(r + 0.08f, 1.25f, 0));
            // Teal strips sit 0.05 m inside each doorway edge.
            Part(d.transform, "StripA", RBox(new Vector3(0.05f, 1.8f, 0.74f), 0.02f), _m.Teal, new Vector3(-r + 0.05f, 1.2f, 0));
            Part(d.transform, "StripB", RBox(new Vector3(0.05f, 1.8f, 0.74f), 0.02f), _m.Teal, new Vector3(r - 0.05f, 1.2f, 0));
            Part(d.transform, "Threshold", RBox(new Vector3(DoorWidth, 0.03f, 0.6f), 0.01f), _m.MetalDark, new Vector3(0, 0.015f, 0));

            // --- leaves: two panels with a hazard band ---
            var panel = RBox(new Vector3(1.55f, 2.3f, 0.12f), 0.05f);
            // Leaves start at the open offset, 2.3 m from centre. Each 1.55 m panel then spans
            // 1.525..3.075, just past the 1.5 m doorway edge.
            door.leafA = Group(d.transform, "LeafA", new Vector3(-2.3f, 1.15f, 0));
            door.leafB = Group(d.transform, "LeafB", new Vector3(2.3f, 1.15f, 0));
            foreach (var leaf in new[] { door.leafA, door.leafB })
            {
                Part(leaf, "Panel", panel, _m.WallPanel);
                Part(leaf, "Band", RBox(new Vector3(1.4f, 0.12f, 0.14f), 0.03f), _m.Hazard, new Vector3(0, -0.30f, 0));
            }
            // leaf offsets for the open and closed states
            door.openOffset = 2.3f;
            // 0.775 is half a panel width, so at the closed offset the two leaves meet exactly at
            // the door centre.
            door.closedOffset = 0.775f;

            // lock status lights
            var lights = new List<Renderer>();
            // One status sphere on top of each post, at ±1.58 and 2.52 m high.
            foreach (var s in new[] { -1, 1 })
                lights.Add(Part(d.transform, "Status", Sphere(0.07f), _m.Teal, new Vector3(s * (r + 0.08f), 2.52f, 0f)));
            door.statusLights = lights.ToArray();

            // --- locked barrier across the doorway ---
            var barrier = new GameObject("Barrier").transform;
            barrier.SetParent(d.transform, false);
            // The field is 3 m wide and WallHeight tall, centred at 1.2 m, so it fills y 0..2.4
            // across the doorway.
            Box(barrier, "Field", Vector3.up * 1.20f, new Vector3(DoorWidth, WallHeight, 0.04f), _m.DoorField, false);
            // The LOCKED label floats 0.35 m above the field, with font size set to WallHeight.
            Label(barrier, "LOCKED", new Vector3(0, WallHeight + 0.35f, 0), WallHeight, new Color(1f, 0.4f, 0.42f));
            // The barrier starts hidden and is passed to the Door as barrierVisual.
            barrier.gameObject.SetActive(false);
            door.barrierVisual = barrier.gameObject;
        }

        /// <summary>
        /// Creates a station node at a world position with a TaskStation (key, display name,
        /// highlight) and a floating upper-case name label. It returns the node so callers can add
        /// the station's visuals and collider.
        /// </summary>
        static Transform Station(Transform parent, string key, string displayName, Vector3 pos)
        {
            // Node names are "Station " plus the key, so each station is named by its key.
            var g = new GameObject("Station " + key);
            g.transform.SetParent(parent, false);
            g.transform.position = pos;
            var st = g.AddComponent<TaskStation>();
            st.stationKey = key; st.displayName = displayName;

            // The highlight is a flattened torus of radius 1.25 around the station base, starting
            // hidden.
            var hl = Part(g.transform, "Highlight", Torus(1.25f, 0.06f), _m.Highlight, Vector3.up * 0.04f, scale: new Vector3(1, 0.2f, 1));
            hl.gameObject.SetActive(false);
            st.highlight = hl.gameObject;

            // world-space prompt marker
            Label(g.transform, displayName.ToUpperInvariant(), Vector3.up * 2.7f, 1.9f, new Color(0.75f, 0.95f, 1f));
            // Callers add their parts to the returned transform, so station visuals move with the
            // station node.
            return g.transform;
        }

        /// <summary>
        /// Bench made of a seat, a backrest tilted 10°, and two legs; a single box collider covers
        /// it.
        /// </summary>
        static void Bench(Transform parent, Vector3 pos, Quaternion rot)
        {
            var b = Group(parent, "Bench", pos); b.localRotation = rot;
            Part(b, "Seat", RBox(new Vector3(1.7f, 0.12f, 0.5f), 0.05f), _m.Fabric, new Vector3(0, 0.45f, 0));
            Part(b, "Back", RBox(new Vector3(1.7f, 0.45f, 0.1f), 0.04f), _m.Fabric, new Vector3(0, 0.75f, -0.22f), rot: Quaternion.Euler(-10, 0, 0));
            foreach (float s in new[] { -0.7f, 0.7f })
                Part(b, "Leg", RBox(new Vector3(0.08f, 0.45f, 0.42f), 0.02f), _m.MetalDark, new Vector3(s, 0.22f, 0));
            // The collider covers the full 1.7 m seat width from the floor to 1 m up.
            var c = b.gameObject.AddComponent<BoxCollider>();
            c.size = new Vector3(1.7f, 1f, 0.55f); c.center = new Vector3(0, 0.5f, 0);
        }

        /// <summary>
        /// Potted plant with six randomised leaves around a central bush; a capsule collider covers
        /// it.
        /// </summary>
        static void Planter(Transform parent, Vector3 pos)
        {
            var p = Group(parent, "Planter", pos);
            Part(p, "Pot", RCyl(0.45f, 0.65f, 0.08f), _m.Pot);
            Part(p, "Soil", RCyl(0.4f, 0.05f, 0f), _m.Rubber, new Vector3(0, 0.62f, 0));
            // Seeding from the position's hash gives each planter its own leaf arrangement, and
            // the same position repeats the same arrangement.
            var rnd = new System.Random(pos.GetHashCode());
            for (int i = 0; i < 6; i++)
            {
                // Leaves are spread 60° apart, each with 0–19° of extra yaw.
                float a = i * 60f + rnd.Next(20);
                // Each leaf tilts 35–59° from upright.
                var rot = Quaternion.Euler(-35 - rnd.Next(25), a, 0);
                // Each leaf is pushed 0.3 m out along its tilted up axis from a point 0.75 m high
                // and stretched along that same axis.
                Part(p, "Leaf", Sphere(0.18f), _m.Plant, new Vector3(0, 0.75f, 0) + rot * Vector3.up * 0.30f,
                    rot: Quaternion.LookRotation(rot * Vector3.up), scale: new Vector3(0.6f, 0.35f, 1.4f));
            }
            Part(p, "Bush", Sphere(0.3f), _m.Plant, new Vector3(0, 0.95f, 0), scale: new Vector3(1, 0.9f, 1));
            // A capsule 2 m tall centred 1 m up, so it spans the floor to 2 m.
            var c = p.gameObject.AddComponent<CapsuleCollider>();
            c.radius = 0.45f; c.height = 2f; c.center = Vector3.up;
        }

        /// <summary>Glowing CRT/wall screen panel with scrolling status data.</summary>
        static void WallScreen(Transform parent, Vector3 pos, Quaternion rot, Vector2 size)
        {
            var s = Group(parent, "WallScreen", pos);
            s.localRotation = rot;
            Part(s, "Frame", RBox(new Vector3(size.x + 0.14f, size.y + 0.14f, 0.08f), 0.04f), _m.WallDark);
            var d = Part(s, "Display", RBox(new Vector3(size.x, size.y, 0.03f), 0.02f), _m.Screen, new Vector3(0, 0, 0.04f));
            d.gameObject.AddComponent<ScrollingTexture>().speed = new Vector2(0, 0.03f);
        }

        /// <summary>Spinning beacon light (visual only).</summary>
        static void Beacon(Transform parent, Vector3 pos)
        {
            var b = Group(parent, "Beacon", pos);
            Part(b, "Base", RCyl(0.14f, 0.08f, 0.02f), _m.MetalDark);
            var head = Group(b, "Head", new Vector3(0, 0.08f, 0));
            Part(head, "Dome", Sphere(0.12f), _m.Amber, scale: new Vector3(1, 1.2f, 1));
            Part(head, "Shade", RBox(new Vector3(0.05f, 0.2f, 0.26f), 0.02f), _m.MetalDark);
            head.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0, 220f, 0);
        }

        /// <summary>
        /// Storage cabinet with a colliding body and a scrolling LED face 0.3 m in front on local
        /// +Z.
        /// </summary>
        static void Cabinet(Transform parent, Vector3 pos, Quaternion rot)
        {
            var c = Group(parent, "Cabinet", pos); c.localRotation = rot;
            Part(c, "Body", RBox(new Vector3(0.9f, 1.7f, 0.6f), 0.05f), _m.MetalDark, new Vector3(0, 0.85f, 0), collider: true);
            var leds = Part(c, "Leds", RBox(new Vector3(0.6f, 0.9f, 0.02f), 0.01f), _m.Leds, new Vector3(0, 1.0f, 0.3f));
            leds.gameObject.AddComponent<ScrollingTexture>().speed = new Vector2(0, 0.2f);
        }

        /// <summary>
        /// Server rack with a colliding body; its LED panel and teal vent sit on the local −Z face.
        /// </summary>
        static void ServerRack(Transform parent, Vector3 pos)
        {
            var r = Group(parent, "ServerRack", pos);
            Part(r, "Body", RBox(new Vector3(0.85f, 2.1f, 0.7f), 0.05f), _m.MetalDark, new Vector3(0, 1.05f, 0), collider: true);
            var leds = Part(r, "Leds", RBox(new Vector3(0.65f, 1.7f, 0.02f), 0.01f), _m.Leds, new Vector3(0, 1.1f, -0.36f));
            leds.gameObject.AddComponent<ScrollingTexture>().speed = new Vector2(0, 0.35f);
            Part(r, "Vent", RBox(new Vector3(0.6f, 0.1f, 0.03f), 0.01f), _m.Teal, new Vector3(0, 2f, -0.36f));
        }

        /// <summary>
        /// Swivel chair with a yaw in degrees; it has no collider.
        /// </summary>
        static void Chair(Transform parent, Vector3 pos, float yaw)
        {
            var c = Group(parent, "Chair", pos); c.localRotation = Quaternion.Euler(0, yaw, 0);
            Part(c, "Seat", RCyl(0.28f, 0.1f, 0.04f), _m.Fabric, new Vector3(0, 0.45f, 0));
            Part(c, "Back", RBox(new Vector3(0.48f, 0.5f, 0.08f), 0.04f), _m.Fabric, new Vector3(0, 0.8f, -0.24f));
            Part(c, "Pole", RCyl(0.04f, 0.42f, 0), _m.Metal, new Vector3(0, 0.03f, 0));
            Part(c, "Foot", RCyl(0.25f, 0.05f, 0.02f), _m.MetalDark, Vector3.zero);
        }

        /// <summary>
        /// Shelving unit with four posts, three shelves filled left to right with seeded random
        /// boxes, and one box collider over the whole unit.
        /// </summary>
        static void Shelving(Transform parent, Vector3 pos, Quaternion rot, float length, int seed)
        {
            var s = Group(parent, "Shelving", pos); s.localRotation = rot;
            // Fixed height 2.1 and depth 0.7; only the length varies between units.
            float h = 2.1f, depth = 0.7f;
            // Posts go at the four corners, at ±length/2 and ±depth/2.
            foreach (float x in new[] { -length / 2, length / 2 })
                foreach (float z in new[] { -depth / 2, depth / 2 })
                    Part(s, "Post", RBox(new Vector3(0.07f, h, 0.07f), 0.02f), _m.MetalDark, new Vector3(x, h / 2, z));
            var rnd = new System.Random(seed);
            for (int tier = 0; tier < 3; tier++)
            {
                // Shelves sit at y 0.15, 0.87 and 1.59.
                float y = 0.15f + tier * 0.72f;
                Part(s, "Shelf", RBox(new Vector3(length, 0.05f, depth), 0.015f), _m.Metal, new Vector3(0, y, 0));
                float x = -length / 2 + 0.15f;
                // Boxes are added until the next one would start within 0.35 m of the right end,
                // so a box can hang past that end by up to its own width.
                while (x < length / 2 - 0.35f)
                {
                    // Box widths fall between 0.30 and 0.65 m and heights between 0.25 and 0.55 m.
                    float w = 0.30f + (float)rnd.NextDouble() * 0.35f;
                    float bh = 0.25f + (float)rnd.NextDouble() * 0.3f;
                    // Roughly 75% cardboard; the rest splits evenly between red and wall-panel
                    // material.
                    var mat = rnd.NextDouble() < 0.75 ? _m.Cardboard : (rnd.NextDouble() < 0.5 ? _m.ToolRed : _m.WallPanel);
                    Part(s, "Box", RBox(new Vector3(w, bh, depth * 0.8f), 0.03f), mat, new Vector3(x + w / 2, y + 0.025f + bh / 2, 0));
                    // The next box starts after this one's width plus a 6 cm gap.
                    x += w + 0.06f;
                }
            }
            // One collider covers the full length, height and depth.
            var col = s.gameObject.AddComponent<BoxCollider>();
            col.size = new Vector3(length, h, depth); col.center = new Vector3(0, h / 2, 0);
        }

        /// <summary>
        /// Red container with a colliding body, five ribs and a label plate on its −Z side.
        /// </summary>
        static void Container(Transform parent, Vector3 pos)
        {
            var c = Group(parent, "Container", pos);
            Part(c, "Body", RBox(new Vector3(2.6f, 1.5f, 1.3f), 0.08f), _m.ToolRed, new Vector3(0, 0.75f, 0), collider: true);
            // Ribs sit 0.55 m apart, from x −1.1 to 1.1.
            for (int i = -2; i <= 2; i++)
                Part(c, "Rib", RBox(new Vector3(0.08f, 1.45f, 1.34f), 0.02f), _m.MetalDark, new Vector3(i * 0.55f, 0.75f, 0));
            Part(c, "Label", RBox(new Vector3(0.7f, 0.25f, 0.02f), 0.01f), _m.WallPanel, new Vector3(-0.8f, 1.1f, -0.66f));
        }

        /// <summary>
        /// Three crates, two on the floor and one on top, with straps and a shared collider.
        /// </summary>
        static void Crates(Transform parent, Vector3 pos)
        {
            var c = Group(parent, "Crates", pos);
            var crate = RBox(new Vector3(0.9f, 0.9f, 0.9f), 0.06f);
            foreach (var o in new[] { new Vector3(0, 0.45f, 0), new Vector3(0.95f, 0.45f, -0.1f), new Vector3(0.45f, 1.35f, -0.05f) })
            {
                // Yaw is 12° per metre of x offset: 0°, 11.4° and 5.4° for the three crates.
                Part(c, "Crate", crate, _m.Crate, o, rot: Quaternion.Euler(0, o.x * 12, 0));
                Part(c, "Strap", RBox(new Vector3(0.92f, 0.1f, 0.92f), 0.02f), _m.MetalDark, o, rot: Quaternion.Euler(0, o.x * 12, 0));
            }
            // The collider is centred 0.48 m along +X, between the two floor crates.
            var col = c.gameObject.AddComponent<BoxCollider>();
            col.size = new Vector3(2f, 1.8f, 1f); col.center = new Vector3(0.48f, 0.9f, 0);
        }

        /// <summary>
        /// Barrel with two bands, amber at 0.3 m and dark at 0.65 m, and a capsule collider.
        /// </summary>
        static void Barrel(Transform parent, Vector3 pos)
        {
            var b = Group(parent, "Barrel", pos);
            Part(b, "Body", RCyl(0.33f, 0.95f, 0.06f), _m.Metal);
            Part(b, "Band", Torus(0.335f, 0.025f), _m.Amber, new Vector3(0, 0.3f, 0));
            Part(b, "Band", Torus(0.335f, 0.025f), _m.MetalDark, new Vector3(0, 0.65f, 0));
            // The capsule is 1.2 m tall and centred 0.5 m up, so it covers y −0.1..1.1.
            var c = b.gameObject.AddComponent<CapsuleCollider>();
            c.radius = 0.33f; c.height = 1.2f; c.center = Vector3.up * 0.5f;
        }

        /// <summary>
        /// Pallet of five slats on three runners, loaded with one carton.
        /// </summary>
        static void Pallet(Transform parent, Vector3 pos)
        {
            var p = Group(parent, "Pallet", pos);
            for (int i = -2; i <= 2; i++)
                Part(p, "Slat", RBox(new Vector3(1.2f, 0.04f, 0.16f), 0.01f), _m.Crate, new Vector3(0, 0.12f, i * 0.24f));
            foreach (float x in new[] { -0.5f, 0, 0.5f })
                Part(p, "Runner", RBox(new Vector3(0.12f, 0.1f, 1.1f), 0.02f), _m.Crate, new Vector3(x, 0.05f, 0));
            Part(p, "Load", RBox(new Vector3(0.8f, 0.5f, 0.7f), 0.04f), _m.Cardboard, new Vector3(0, 0.39f, 0));
            // The collider is set only by size; its centre stays at the node origin.
            var c = p.gameObject.AddComponent<BoxCollider>();
            c.size = new Vector3(1.2f, 1.3f, 1.1f);
        }

        /// <summary>
        /// Adds the dock body, battery cell, cap and gauge to an existing station node, plus a
        /// collider on the station itself.
        /// </summary>
        static void ChargingDock(Transform station)
        {
            Part(station, "Dock", RBox(new Vector3(0.75f, 0.85f, 0.6f), 0.06f), _m.MetalDark, new Vector3(0, 0.42f, 0));
            Part(station, "Cell", RCyl(0.13f, 0.4f, 0.04f), _m.Amber, new Vector3(0, 0.85f, 0));
            Part(station, "CellCap", RCyl(0.08f, 0.06f, 0.02f), _m.Metal, new Vector3(0, 1.25f, 0));
            Part(station, "Gauge", RBox(new Vector3(0.4f, 0.08f, 0.02f), 0.01f), _m.Teal, new Vector3(0, 0.55f, 0.31f));
            // The collider is 1.2 m tall and centred 0.6 m up, so it covers the dock and the cell
            // up to 1.2 m.
            var c = station.gameObject.AddComponent<BoxCollider>();
            c.size = new Vector3(0.75f, 1.2f, 0.6f); c.center = Vector3.up * 0.6f;
        }

        /// <summary>
        /// Workbench with a top, legs, lower shelf, tools and a lamp; one box collider covers it.
        /// </summary>
        static void Workbench(Transform parent, Vector3 pos, Quaternion rot)
        {
            var w = Group(parent, "Workbench", pos); w.localRotation = rot;
            Part(w, "Top", RBox(new Vector3(2.2f, 0.1f, 0.9f), 0.03f), _m.Crate, new Vector3(0, 0.9f, 0));
            foreach (float x in new[] { -1f, 1f })
                Part(w, "Leg", RBox(new Vector3(0.08f, 0.88f, 0.8f), 0.02f), _m.MetalDark, new Vector3(x, 0.44f, 0));
            Part(w, "Shelf", RBox(new Vector3(2f, 0.04f, 0.75f), 0.01f), _m.Metal, new Vector3(0, 0.25f, 0));
            Part(w, "Toolbox", RBox(new Vector3(0.5f, 0.25f, 0.28f), 0.04f), _m.ToolRed, new Vector3(-0.6f, 1.08f, 0.1f));
            Part(w, "Handle", RCyl(0.02f, 0.4f, 0), _m.Metal, new Vector3(0.3f, 0.97f, 0.1f), rot: Quaternion.Euler(0, 0, 90));
            Part(w, "WrenchHead", Torus(0.05f, 0.015f), _m.Metal, new Vector3(0.52f, 0.97f, 0.1f));
            Part(w, "Hammer", RBox(new Vector3(0.18f, 0.06f, 0.06f), 0.02f), _m.MetalDark, new Vector3(0.1f, 0.98f, -0.2f));
            Part(w, "HammerGrip", RCyl(0.018f, 0.3f, 0), _m.Crate, new Vector3(0.1f, 0.96f, -0.2f), rot: Quaternion.Euler(90, 0, 0));
            Part(w, "Lamp", RBox(new Vector3(0.12f, 0.6f, 0.12f), 0.02f), _m.MetalDark, new Vector3(0.95f, 1.25f, -0.3f));
            Part(w, "LampHead", RBox(new Vector3(0.3f, 0.08f, 0.2f), 0.03f), _m.Amber, new Vector3(0.85f, 1.55f, -0.25f));
            // The collider covers the 2.2 × 0.9 m footprint up to 1 m.
            var c = w.gameObject.AddComponent<BoxCollider>();
            c.size = new Vector3(2.2f, 1f, 0.9f); c.center = new Vector3(0, 0.5f, 0);
        }

        /// <summary>
        /// Wall-mounted pegboard with seven random-size tool shapes on its −Z face.
        /// </summary>
        static void Pegboard(Transform parent, Vector3 pos)
        {
            var p = Group(parent, "Pegboard", pos);
            Part(p, "Board", RBox(new Vector3(2.2f, 1.2f, 0.05f), 0.02f), _m.WallDark);
            // Fixed seed 4, so the tool sizes and heights repeat on every build.
            var rnd = new System.Random(4);
            // Tools sit 0.3 m apart from x −0.9; tools 0, 3 and 6 are red.
            for (int i = 0; i < 7; i++)
                Part(p, "Tool", RBox(new Vector3(0.08f + (float)rnd.NextDouble() * 0.25f, 0.2f + (float)rnd.NextDouble() * 0.4f, 0.03f), 0.015f),
                    i % 3 == 0 ? _m.ToolRed : _m.Metal, new Vector3(-0.9f + i * 0.3f, (float)rnd.NextDouble() * 0.3f - 0.1f, -0.04f));
        }

        /// <summary>
        /// Robot arm of two tube segments and joints on a turret; the turret has a Spinner at 12°/s
        /// and the base has a static capsule collider.
        /// </summary>
        static void RobotArm(Transform parent, Vector3 pos)
        {
            var r = Group(parent, "Robot Arm", pos);
            Part(r, "Base", RCyl(0.4f, 0.3f, 0.06f), _m.MetalDark);
            var turret = Group(r, "Turret", new Vector3(0, 0.3f, 0));
            // Only the turret group carries the Spinner, so both arm segments and the claw turn
            // with it while the base stays still.
            turret.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0, 12f, 0);
            Part(turret, "Joint", Sphere(0.18f), _m.Amber);
            Part(turret, "Arm1", Tube(new[] { Vector3.zero, new Vector3(0.1f, 0.8f, 0.2f) }, 0.08f, 10, 1), _m.WallPanel);
            Part(turret, "Joint2", Sphere(0.12f), _m.Amber, new Vector3(0.1f, 0.8f, 0.2f));
            Part(turret, "Arm2", Tube(new[] { new Vector3(0.1f, 0.8f, 0.2f), new Vector3(0.5f, 1.0f, 0.7f) }, 0.06f, 10, 1), _m.WallPanel);
            Part(turret, "Claw", RBox(new Vector3(0.2f, 0.12f, 0.18f), 0.03f), _m.MetalDark, new Vector3(0.5f, 0.95f, 0.75f));
            // The collider is on the unrotated parent and covers a 0.45 m radius up to 2 m.
            var c = r.gameObject.AddComponent<CapsuleCollider>();
            c.radius = 0.45f; c.height = 2f; c.center = Vector3.up;
        }

        /// <summary>
        /// Wall sign made of a dark plate and bold teal text placed on its −Z side.
        /// </summary>
        static void Sign(Transform parent, string text, Vector3 pos, Quaternion rot)
        {
            var s = Group(parent, "Sign " + text, pos); s.localRotation = rot;
            // The plate width is 0.2 m per character, at least 2 m. "STORAGE" (7 characters) gets
            // 2 m; "EXIT  →  WORKSHOP" (17) gets 3.4 m.
            Part(s, "Plate", RBox(new Vector3(Mathf.Max(2f, text.Length * 0.20f), 0.42f, 0.06f), 0.06f), _m.WallDark);
            var go = new GameObject("Text");
            go.transform.SetParent(s, false);
            // The text sits at z −0.04, just beyond the plate's front face at −0.03.
            go.transform.localPosition = new Vector3(0, 0, -0.04f);
            var tmp = go.AddComponent<TextMeshPro>();
            if (LabelFont != null) tmp.font = LabelFont;
            tmp.text = text; tmp.fontSize = 2.2f; tmp.alignment = TextAlignmentOptions.Center;
            tmp.color = new Color(0.45f, 1f, 0.92f); tmp.fontStyle = FontStyles.Bold;
            tmp.characterSpacing = 6; tmp.textWrappingMode = TextWrappingModes.NoWrap;
            // A fixed 4 × 0.5 text rect with wrapping off.
            tmp.rectTransform.sizeDelta = new Vector2(4f, 0.5f);
        }

        /// <summary>
        /// Faint text lying flat on the floor, placed in world space.
        /// </summary>
        static void RoomLabel(Transform parent, string text, Vector3 pos, float size)
        {
            var go = new GameObject("Label " + text);
            go.transform.SetParent(parent, false);
            // A 90° turn about X lays the text face-up on the floor.
            go.transform.position = pos; go.transform.rotation = Quaternion.Euler(90, 0, 0);
            var tmp = go.AddComponent<TextMeshPro>();
            if (LabelFont != null) tmp.font = LabelFont;
            // The caller's size is multiplied by 10 for the font size.
            tmp.text = text; tmp.fontSize = size * 10f; tmp.alignment = TextAlignmentOptions.Center;
            // Alpha 0.10 keeps floor labels faint.
            tmp.color = new Color(0.55f, 0.95f, 0.9f, 0.10f); tmp.fontStyle = FontStyles.Bold;
            tmp.characterSpacing = 10; tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.rectTransform.sizeDelta = new Vector2(20f, 4f);
        }

        /// <summary>
        /// Floating bold text at a local position, with a Billboard component.
        /// </summary>
        static void Label(Transform parent, string text, Vector3 localPos, float size, Color color)
        {
            var go = new GameObject("Label");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            var tmp = go.AddComponent<TextMeshPro>();
            if (LabelFont != null) tmp.font = LabelFont;
            tmp.text = text; tmp.fontSize = size; tmp.alignment = TextAlignmentOptions.Center;
            tmp.color = color; tmp.fontStyle = FontStyles.Bold;
            tmp.characterSpacing = 4; tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.rectTransform.sizeDelta = new Vector2(6f, 1f);
            // Billboard is added last, after the text is fully set up.
            go.AddComponent<Billboard>();
        }

        /// <summary>
        /// Point light at a local position with shadows off; returned so callers can add components
        /// to it, such as the corridor's FlickerLight.
        /// </summary>
        static Light PointLight(Transform parent, Vector3 pos, Color color, float range, float intensity)
        {
            var go = new GameObject("Light");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            var l = go.AddComponent<Light>();
            // Shadows are off for every light made here.
            l.type = LightType.Point; l.color = color; l.range = range; l.intensity = intensity; l.shadows = LightShadows.None;
            return l;
        }

        /// <summary>Red emergency spot light, dark and disabled until its <see cref="EmergencyLight"/> drives it.</summary>
        static void EmergencyBeacon(Transform parent, Vector3 pos)
        {
            var beaconGo = new GameObject("Emergency Light");
            beaconGo.transform.SetParent(parent, false);
            beaconGo.transform.position = pos;
            beaconGo.transform.rotation = Quaternion.Euler(35, 0, 0);
            var beacon = beaconGo.AddComponent<Light>();
            beacon.type = LightType.Spot;
            beacon.color = new Color(1f, 0.12f, 0.15f);
            beacon.range = 14f; beacon.spotAngle = 70f; beacon.intensity = 0f;
            beacon.shadows = LightShadows.None;
            beacon.enabled = false;
            beaconGo.AddComponent<EmergencyLight>();
        }

        // ----------------------------------------------------------------- mesh factory

        static Mesh M(string key, System.Func<Mesh> create) { return _meshSource("Map_" + key, create); }
        /// <summary>
        /// Formats with up to three decimals in invariant culture, so keys don't depend on the
        /// locale's decimal separator: 0.05f becomes "0.05" and 2.4f becomes "2.4".
        /// </summary>
        static string K(float f) { return f.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture); }

        /// <summary>
        /// Boxes with the same size and corner radius share one cached mesh; each call builds a
        /// rounded box with 2 segments.
        /// </summary>
        static Mesh RBox(Vector3 s, float r) => M($"rbox_{K(s.x)}_{K(s.y)}_{K(s.z)}_{K(r)}", () => MeshFactory.RoundedBox(s, r, 2));
        /// <summary>
        /// The cylinder key holds radius, height and bevel; 24 sides.
        /// </summary>
        static Mesh RCyl(float r, float h, float b) => M($"rcyl_{K(r)}_{K(h)}_{K(b)}", () => MeshFactory.RoundedCylinder(r, h, b, 24));
        /// <summary>
        /// Torus with 32 segments around the ring and 8 around the tube.
        /// </summary>
        static Mesh Torus(float R, float r) => M($"torus_{K(R)}_{K(r)}", () => MeshFactory.Torus(R, r, 32, 8));
        /// <summary>
        /// Sphere mesh cached by radius, built with 18 × 9 segments.
        /// </summary>
        static Mesh Sphere(float r) => M($"sphere_{K(r)}", () => MeshFactory.Sphere(r, 18, 9));
        /// <summary>
        /// Tube keys include the radius and every point, so the same path and radius reuse one
        /// mesh.
        /// </summary>
        static Mesh Tube(Vector3[] pts, float r, int sides = 8, int sub = 6)
        {
            string key = $"tube_{K(r)}";
            // Every point adds its three coordinates to the key, so long paths make long keys.
            foreach (var p in pts) key += $"_{K(p.x)},{K(p.y)},{K(p.z)}";
            // Keys over 120 characters are swapped for the radius plus the long key's hash as 8
            // hex digits.
            if (key.Length > 120) key = $"tube_{K(r)}_{key.GetHashCode():X8}";
            return M(key, () => MeshFactory.Tube(pts, r, sides, sub));
        }

        // ----------------------------------------------------------------- primitive helpers

        static Transform Group(Transform parent, string name, Vector3 pos = default)
        {
            var t = new GameObject(name).transform;
            t.SetParent(parent, false);
            t.localPosition = pos;
            return t;
        }

        /// <summary>Decorative visual piece using a shared mesh asset (no per-part asset creation).</summary>
        static Renderer Part(Transform parent, string name, Mesh mesh, Material mat,
            Vector3 localPos = default, Quaternion? rot = null, Vector3? scale = null, bool collider = false)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.transform.localRotation = rot ?? Quaternion.identity;
            go.transform.localScale = scale ?? Vector3.one;
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var r = go.AddComponent<MeshRenderer>();
            r.sharedMaterial = mat;
            // This scaled size feeds the shadow rule below: the part's mesh bounds multiplied by
            // its local scale.
            var size = Vector3.Scale(mesh.bounds.size, go.transform.localScale);
            // Shadows are off for glowing or effect materials, and for any part whose largest
            // scaled side is 0.4 m or less. A Sphere(0.07f) status light, 0.14 m across, casts
            // none.
            r.shadowCastingMode = (mat == _m.Teal || mat == _m.Amber || mat == _m.Red || mat == _m.Holo ||
                mat == _m.Highlight || mat == _m.Screen || mat == _m.Leds ||
                Mathf.Max(size.x, Mathf.Max(size.y, size.z)) <= 0.4f)
                ? ShadowCastingMode.Off : ShadowCastingMode.On;
            // Colliders come from the unscaled mesh bounds; the BoxCollider then follows the
            // object's own scale.
            if (collider)
            {
                var c = go.AddComponent<BoxCollider>();
                c.size = mesh.bounds.size;
                c.center = mesh.bounds.center;
            }
            return r;
        }

        /// <summary>Static unit cube scaled to size; casts shadows and keeps its collider only when a collider is asked for.</summary>
        public static Transform Box(Transform parent, string name, Vector3 localPos, Vector3 size, Material mat, bool collider)
        {
            // CreatePrimitive returns a unit cube with a BoxCollider already attached; localScale
            // sets its real size.
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = name;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.transform.localScale = size;
            var r = go.GetComponent<MeshRenderer>();
            r.sharedMaterial = mat;
            // One flag controls both shadow casting and collider, so only colliding boxes, such as
            // wall bodies and the ground, cast shadows.
            r.shadowCastingMode = collider ? ShadowCastingMode.On : ShadowCastingMode.Off;
            if (!collider)
            {
                var bc = go.GetComponent<Collider>();
                // Object.Destroy is used in play mode, and DestroyImmediate in edit mode, where
                // Destroy is not allowed.
                if (Application.isPlaying) Object.Destroy(bc); else Object.DestroyImmediate(bc);
            }
            // Every box is marked static.
            go.isStatic = true;
            return go.transform;
        }
    }
}
