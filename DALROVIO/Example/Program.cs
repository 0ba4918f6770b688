// Starts the engine's example.
using var game = new DALROVIO.Example.ExampleGame();
game.IsMouseVisible = true;
game.Run();
