// Starts the room server as Unity would load its scene: builds the scene, then runs the frame loop
// for ever.
using UnityEngine;

Scene.Build();
FrameLoop.RunForever();
