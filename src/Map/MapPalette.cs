/*
 * Plain holder for the station's runtime materials, grouped as surfaces, props, effects and
 * per-room floors; it has no behaviour, and each field stays null until assigned.
 */
using UnityEngine;

namespace LastLie.Map
{
    /// <summary>
    /// Runtime material set for the generated station.
    /// </summary>
    public class MapPalette
    {
        public Material Ground, WallPanel, WallDark, Teal, Amber, Red, Metal, MetalDark, Rubber;
        public Material Screen, Window, Holo, Hazard, Cardboard, Crate, Plant, Pot, Fabric, ToolRed, Leds;
        public Material Highlight, DoorField;
        public Material Additive;
        public Material Smoke;
        public Material FloorHall, FloorStorage, FloorGenerator, FloorControl, FloorWorkshop, FloorCorridor;
    }
}
