-- The campaign level played where no level data comes with the script.
-- A ring of sixteen asteroids; the game then gives the player and each enemy faction it
-- activates a home asteroid with a Dyson tree and seedlings.
-- Win: own every asteroid. Lose: no Dyson tree and no seedling left.

function LevelSetup()
    AddAsteroidRing(16, 0, 0, 4000, 500)
end

function LevelLogic()
    Pause()
    MessageBox("CampaignGreeting")
    WaitDialog()
    Unpause()

    while GameRunning() do
        local player = GetEmpire(1)
        if player:GetNumOwnedAsteroids() == GetNumAsteroids() then
            EndLevel(true, "CampaignWon")
            return
        end
        if player.NumDysonTrees == 0 and player.NumSeedlings == 0 then
            EndLevel(false, "CampaignLost")
            return
        end
        coroutine.yield()
    end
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
