// Starts the game on the desktop. DesktopInput hands the mouse and keys to the phone's stand-ins.
using var game = new Ski.Main();
game.IsMouseVisible = true;
game.Components.Add(new Stubs.DesktopInput(game));
game.Run();
