using UnityEngine;

// Plays the engine's part: loads the main menu, or the level named as the argument, runs a few
// seconds of frames, and the log shows what the game did.
Scenes.Setup();
Application.LoadLevel(args.Length > 0 ? args[0] : "MainMenu");
for (int frame = 0; frame < 150; frame++)
    Engine.Step(1f / 30);
