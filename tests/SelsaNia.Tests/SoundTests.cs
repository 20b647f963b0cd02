/*
 * Loads the audio engine, two wave banks and the "Main" sound bank through the shared sound
 * manager, then checks cues and positional emitters against that bank. The first test plays every
 * listed cue, stops it, then stops the "Default" category and looks up an unknown name. The second
 * test places two listeners and emitters in a scene, then checks the averaged listener, the
 * emitter's 3D position and that cues stop when their emitter leaves the scene.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using SelsaNia.Objects.Sound;
using SelsaNia.Scenes;
using Xunit;

namespace SelsaNia.Tests;

public class SoundTests
{
    /// <summary>Fresh managers and the game's sound files, loaded as LoadGameState loads them.</summary>
    static Scene LoadSound()
    {
        Scene scene = EngineCoreTests.Start();
        // XNA wave banks and sound banks are built on an AudioEngine, so the engine file has to
        // load before either bank.
        Manager.Sound.LoadEngine("Content/Sound/SpaceGame.xgs");
        Manager.Sound.LoadWaveBank("Content/Sound/WaveBank1.xwb", false);
        Manager.Sound.LoadWaveBank("Content/Sound/Music.xwb", true);
        Manager.Sound.LoadSoundBank("Main", "Content/Sound/SoundBank1.xsb");
        // One engine update runs after loading and before any test fetches a cue.
        Manager.Sound.Update();
        return scene;
    }

    [Fact]
    public void L8_EveryGameCuePlaysWithItsVariablesAndStops() => GameHost.Run(() =>
    {
        LoadSound();
        // Every name here must exist in the "Main" bank, since an unknown name makes GetCue throw
        // an ArgumentException, as the end of this test checks.
        string cues = "MenuStart MenuJoin MenuLeave Music AnnouncerTimeRemaining2M AnnouncerTimeRemaining1M AnnouncerTimeRemaining30S AnnouncerTimeRemaining10S AnnouncerTimeRemaining5S AnnouncerTimeRemaining4S AnnouncerTimeRemaining3S AnnouncerTimeRemaining2S AnnouncerTimeRemaining1S AnnouncerWinner ShipEngine ShipFireWeapon TractorBeam Boost Explosion AsteroidExplosion AsteroidCollision LaserImpact RadarBleep CaptureAsteroidCharge CaptureAsteroidEnd RespawnCharge RespawnEnd";
        foreach (string name in cues.Split(' '))
        {
            Cue cue = Manager.Sound.GetCue("Main", name);
            // Each variable is set to 1 on each cue, whether or not that cue uses it, so the test
            // also requires that setting them does not throw.
            foreach (string variable in "ThrusterIntensity TractorIntensity BoostDuration Winner AsteroidImpactVelocity TimeScale Distance".Split(' '))
            {
                cue.SetVariable(variable, 1);
            }
            cue.Play();
            // The engine is updated between Play and the IsPlaying check, and again between Stop
            // and IsStopped, so each check reads the state after the engine has run.
            Manager.Sound.Update();
            Assert.True(cue.IsPlaying, name);
            cue.Stop(AudioStopOptions.Immediate);
            Manager.Sound.Update();
            Assert.True(cue.IsStopped, name);
        }
        Cue engine = Manager.Sound.GetCue("Main", "ShipEngine"), music = Manager.Sound.GetCue("Main", "Music");
        engine.Play();
        music.Play();
        // Stopping the "Default" category is expected to stop the engine cue but not the music, so
        // the music cue belongs to a different category.
        Manager.Sound.Engine.GetCategory("Default").Stop(AudioStopOptions.AsAuthored);
        Manager.Sound.Update();
        Assert.Equal(new[] { false, true }, new[] { engine.IsPlaying, music.IsPlaying });
        // The music is stopped here so it does not keep playing into the next test.
        music.Stop(AudioStopOptions.Immediate);
        Assert.Throws<ArgumentException>(() => Manager.Sound.GetCue("Main", "Nothing"));
    });

    [Fact]
    public void L8_EmitterPlaysAtTheAverageListenerAndStopsWhenRemoved() => GameHost.Run(() =>
    {
        Scene scene = LoadSound();
        // Listeners at (2, 1) and (2, 3) average to (2, 2).
        foreach (float y in new[] { 1f, 3f })
        {
            SoundListener listener = new SoundListener();
            listener.Position = new Vector2(2, y);
            scene.Root.AddChild(listener);
            Manager.Sound.ActiveListeners.Add(listener);
        }
        SoundEmitter emitter = new SoundEmitter("Main", "ShipEngine", false);
        emitter.Position = new Vector2(2, 2);
        scene.Root.AddChild(emitter);
        EngineCoreTests.Step();
        // A 2D position (x, y) becomes the 3D position (x, 0, y), so the average (2, 2) is
        // expected as (2, 0, 2), and the emitter at (2, 2) takes the same value.
        Assert.Equal(new Vector3(2, 0, 2), Manager.Sound.GetAverageListener().Position);
        Assert.Equal(new Vector3(2, 0, 2), emitter.Emitter.Position);

        Cue cue = emitter.Cue;
        cue.Play();
        EngineCoreTests.Step();
        Manager.Sound.Update();
        Assert.True(cue.IsPlaying);
        // Once the emitter leaves the scene, the next engine update is expected to show its cue
        // stopped.
        scene.Root.RemoveChild(emitter);
        Manager.Sound.Update();
        Assert.False(cue.IsPlaying);

        SoundEmitter impact = new SoundEmitter("Main", "LaserImpact", false);
        // With RemoveWhenDone set, the emitter is expected to take itself off its parent once its
        // cue has finished.
        impact.RemoveWhenDone = true;
        impact.Cue.Play();
        scene.Root.AddChild(impact);
        EngineCoreTests.Step();
        Assert.Same(scene.Root, impact.Parent);
        // A real second passes so the LaserImpact sound can end; the engine update then sees it
        // stopped, and the following step removes the emitter.
        System.Threading.Thread.Sleep(1000);
        Manager.Sound.Update();
        EngineCoreTests.Step();
        Assert.Null(impact.Parent);
    });
}
