-- The arena level played where no level data comes with the script.
-- A ring of twenty asteroids; the game then gives the player and each enemy faction it
-- activates a home asteroid with a Dyson tree and seedlings.
-- Win: every enemy faction defeated. Lose: no Dyson tree and no seedling left.

function LevelSetup()
    AddAsteroidRing(20, 0, 0, 5000, 600)
end

function LevelLogic()
    Pause()
    MessageBox("ArenaGreeting")
    WaitDialog()
    Unpause()

    while GameRunning() do
        local player = GetEmpire(1)
        if EnemiesDefeated() then
            EndLevel(true, "ArenaWon")
            return
        end
        if player.NumDysonTrees == 0 and player.NumSeedlings == 0 then
            EndLevel(false, "ArenaLost")
            return
        end
        coroutine.yield()
    end
end

-- Enemy factions are 2 and up; faction 0 is the neutral greys.
function EnemiesDefeated()
    for team = 2, GetNumFactions() - 1 do
        if not GetEmpire(team).Defeated then
            return false
        end
    end
    return true
end

-- Plays the outcome sound, shows the message until it is closed, then leaves the level.
function EndLevel(win, message)
    if win then
        PlayWinSound()
    else
        PlayLoseSound()
    end
    Pause()
    MessageBox(message)
    WaitDialog()
    Quit(win)
end
